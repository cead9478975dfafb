namespace ETModel
{
	/// <summary>
	/// Added at start on the game role; its systems bind the PowerModifiableValue hooks.
	/// </summary>
	public class PowerComponent : Component
	{
	}

	/// <summary>
	/// A power that tells the hooks when it changes: a unit's (unitIID above 0) or its team's
	/// total.
	/// </summary>
	public class PowerModifiableValue
	{
		public static Action<Role> s_ChangeAction;
		public static Action<Role, long> s_ChangeUnitAction;

		private readonly Role role;
		private readonly long unitIID;

		public long Power { get; private set; }

		public PowerModifiableValue(Role role, long unitIID)
		{
			this.role = role;
			this.unitIID = unitIID;
		}

		public void SetPower(long power)
		{
			if (power == Power)
			{
				return;
			}
			Power = power;
			if (unitIID > 0)
			{
				s_ChangeUnitAction?.Invoke(role, unitIID);
			}
			else
			{
				s_ChangeAction?.Invoke(role);
			}
		}
	}
}
