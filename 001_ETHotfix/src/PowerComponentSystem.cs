/*
 * Connects power recalculation to PowerModifiableValue. When the component awakes, its static
 * change hooks are set to this class's handlers. One handler sets a role's max power to its team's
 * total power. The other passes a changed unit id on to the team.
 */
using ETModel;

namespace ETHotfix
{
	[ObjectSystem]
	public class PowerComponentAwakeSystem : AwakeSystem<PowerComponent>
	{
		public override void Awake(PowerComponent self)
		{
			self.Awake();
		}
	}

	[ObjectSystem]
	public class PowerComponentLoadSystem : LoadSystem<PowerComponent>
	{
		public override void Load(PowerComponent self)
		{
			self.Load();
		}
	}

	public static class PowerComponentSystem
	{
		public static void Awake(this PowerComponent self)
		{
			PowerModifiableValue.s_ChangeAction = ChainPower;
			PowerModifiableValue.s_ChangeUnitAction = ChainUnitPower;
		}

		public static void Load(this PowerComponent self)
		{
			// Load repeats the assignment so that after a reload the static hooks point at the
			// freshly loaded handlers.
			PowerModifiableValue.s_ChangeAction = ChainPower;
			PowerModifiableValue.s_ChangeUnitAction = ChainUnitPower;
		}

		private static void ChainPower(Role role)
		{
			role.SetMaxPower(role.Team.TotalPower.Power);
		}

		private static void ChainUnitPower(Role role, long unitIID)
		{
			role.Team.ChainUnitPower(unitIID);
		}
	}
}
