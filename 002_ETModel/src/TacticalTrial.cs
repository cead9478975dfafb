namespace ETModel
{
	/// <summary>
	/// A role's run of a tactical trial (战术演习): the hero it fights with (battleHero, systemSlot),
	/// the unit it linked (LinkedUnitId) or its own hero (UseOwnHero), whether its teams were built
	/// (attackInitialized, IsDefenseInitialized) and its levels' unlock times (unlock {level: time}).
	/// </summary>
	public class TacticalTrial : Theme
	{
		/// <summary>
		/// The start of the run's unlock day (TacticalTrialActivityConfig.UnlockDay) once it has
		/// come, else 0.
		/// </summary>
		public long UnlockTime
		{
			get
			{
				TacticalTrialActivityConfig config = TacticalTrialConfig.GetActivity(ID);
				long time = DateMgr.Game.GetDayStartTime(StartTime) + ((config?.UnlockDay ?? 1) - 1) * 86400L;
				return config != null && DateMgr.Game.Now >= time ? time : 0;
			}
		}

		public bool IsDefenseInitialized
		{
			get => GetBoolean("defenseInitialized", false);
			set => SetBoolean("defenseInitialized", value);
		}

		public string LinkedUnitId
		{
			get => GetString("linkedUnit");
			set => SetString("linkedUnit", value);
		}

		public bool UseOwnHero
		{
			get => GetBoolean("useOwnHero", false);
			set => SetBoolean("useOwnHero", value);
		}

		public TacticalTrial(DContainer container, string index, DData db, bool isDirty) : base(container, index, db, isDirty)
		{
		}
	}
}
