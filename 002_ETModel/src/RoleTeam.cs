namespace ETModel
{
	public partial class Role
	{
		private RoleTeam team;

		/// <summary>
		/// The role's team: its units' powers and their total.
		/// </summary>
		public RoleTeam Team => team ??= new RoleTeam(this);

		public long MaxPower => Profile.GetLong("maxPower");

		public void SetMaxPower(long power)
		{
			Profile.SetLong("maxPower", power);
		}
	}

	public class RoleTeam
	{
		private readonly Role role;
		private readonly Dictionary<long, PowerModifiableValue> units = new Dictionary<long, PowerModifiableValue>();

		public PowerModifiableValue TotalPower { get; }

		public RoleTeam(Role role)
		{
			this.role = role;
			TotalPower = new PowerModifiableValue(role, 0);
		}

		/// <summary>
		/// The power of a unit in the team, added at 0 on first use.
		/// </summary>
		public PowerModifiableValue GetUnitPower(long unitIID)
		{
			if (!units.TryGetValue(unitIID, out var power))
			{
				units[unitIID] = power = new PowerModifiableValue(role, unitIID);
			}
			return power;
		}

		/// <summary>
		/// A team unit's power changed: the total becomes the sum of the units' powers.
		/// </summary>
		public void ChainUnitPower(long unitIID)
		{
			if (units.ContainsKey(unitIID))
			{
				TotalPower.SetPower(units.Values.Sum(u => u.Power));
			}
		}
	}
}
