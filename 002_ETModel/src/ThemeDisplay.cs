namespace ETModel
{
	/// <summary>
	/// A display activity's role state (hero drill, skin trials).
	/// </summary>
	public class ThemeDisplay : Theme
	{
		public ThemeDisplay(DContainer container, string index, DData db, bool isDirty) : base(container, index, db, isDirty)
		{
		}
	}

	/// <summary>
	/// 古神挑战: the damage the role dealt to the boss.
	/// </summary>
	public class ThemeBoss : Theme
	{
		public long BossDamage
		{
			get => GetLong("damage");
			set => SetLong("damage", value);
		}

		public ThemeBoss(DContainer container, string index, DData db, bool isDirty) : base(container, index, db, isDirty)
		{
		}
	}

	/// <summary>
	/// 洪流 activities: ProgLong2 is the role's ranked damage.
	/// </summary>
	public class ThemeKuroshio : Theme
	{
		public long ProgLong2 => GetLong("progl2");

		public ThemeKuroshio(DContainer container, string index, DData db, bool isDirty) : base(container, index, db, isDirty)
		{
		}
	}

	public enum eGameType
	{
		ThemeBoss = 1101,
	}

	public partial class Role
	{
		public T GetTheme<T>(int id) where T : Theme => GetTheme(id) as T;
	}
}
