using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// How the round {seed, team, ...} of a battle type with a BattleArgs_{type} class becomes the
	/// battle's record: seed and team here, the type's own entries by FillData.
	/// </summary>
	public abstract class BaseBattleArgs
	{
		protected DData args;

		protected abstract DData FillData(DData battleDb);

		/// <summary>
		/// The battle record of the round; the round itself for a type without a class.
		/// </summary>
		public static DData Create(BattleType type, DData round)
		{
			Type argsType = Type.GetType($"ETHotfix.BattleArgs_{type}");
			if (argsType == null)
			{
				return round;
			}
			var battleArgs = (BaseBattleArgs)Activator.CreateInstance(argsType);
			battleArgs.args = round;
			var battleDb = new DData("seed", round.QueryLong("seed"), "team", round.QueryData("team"));
			battleArgs.FillData(battleDb);
			return battleDb;
		}
	}
}
