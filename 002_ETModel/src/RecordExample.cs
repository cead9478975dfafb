namespace ETModel
{
	/// <summary>
	/// The role's records (profile field "records", by name).
	/// </summary>
	public enum RecordExample
	{
		ResonanceDust,
		LodeMaxLevel,
	}

	/// <summary>
	/// The features a role unlocks (profile field "unlock", by number).
	/// </summary>
	public enum eUnlockType
	{
		Race = 1,
		ZoneCup,
		GodFall,
		GloryJourney,
		Resonance,
		Resonance2,
		Resonance3,
	}

	public partial class Role
	{
		public ProfitData ProfitData => new ProfitData(Profile);

		public RoleCharge Charge => new RoleCharge(Profile);

		public ResonanceInfo ResonanceInfo => new ResonanceInfo(Profile);

		public ChallengeDungeonInfo ChallengeDungeonInfo => new ChallengeDungeonInfo(Profile);

		public TacticalTrialInfo TacticalTrialInfo => new TacticalTrialInfo(Profile);

		public CastleTrainCampInfo CastleTrainCampInfo => new CastleTrainCampInfo(Profile);

		public int GetRecord(RecordExample record) => Profile.GetData("records")?.QueryInt(record.ToString()) ?? 0;

		public void SetRecord(RecordExample record, int value) => Profile.SetData("records", Profile.Part("records", d => d.SetInt(record.ToString(), value)));

		public bool IsUnlock(int type) => Profile.GetData("unlock")?.QueryBoolean(type.ToString()) == true;

		public void SetUnlock(int type, bool value) => Profile.SetData("unlock", Profile.Part("unlock", d => d.SetBoolean(type.ToString(), value)));

		/// <summary>
		/// Unlocks the feature when it is locked.
		/// </summary>
		public void DoUnlock(int type)
		{
			if (!IsUnlock(type))
			{
				SetUnlock(type, true);
			}
		}

		/// <summary>
		/// Adds value to the progress of the task.
		/// </summary>
		public void AddTaskRecord(int taskId, int value) => SetTaskProg(taskId, GetTaskProg(taskId) + value);
	}

	public partial class PlayerProfile
	{
		/// <summary>
		/// The skill slots kept by key ("0": the current SkillSlots).
		/// </summary>
		public DData SkillSlotsData
		{
			get => GetData("skillSlotsData");
			set => SetData("skillSlotsData", value);
		}

		public DData SkillSlots => GetData("skillSlots");

		public DData CollectionSkillsData
		{
			get => GetData("collectionSkillsData");
			set => SetData("collectionSkillsData", value);
		}

		public DData CollectionSkills => GetData("collectionSkills");

		/// <summary>
		/// The main-stage chapter and level the role is at.
		/// </summary>
		public int BattleChapter => GetInt("battleChapter");

		public int BattleLevel => GetInt("battleLevel");

		/// <summary>
		/// The field's DData (a new one when unset) after change.
		/// </summary>
		public DData Part(string key, Action<DData> change)
		{
			DData part = GetData(key) ?? new DData();
			change(part);
			return part;
		}
	}

	/// <summary>
	/// The attributes the role earns (profile field "profit", by name).
	/// </summary>
	public class ProfitData
	{
		private readonly PlayerProfile profile;

		public ProfitData(PlayerProfile profile)
		{
			this.profile = profile;
		}

		public void SetAttr(string attr, int value) => profile.SetData("profit", profile.Part("profit", d => d.SetInt(attr, value)));

		public void AddAttr(string attr, int value) => profile.SetData("profit", profile.Part("profit", d => d.AddInt(attr, value)));
	}

	/// <summary>
	/// The role's charge (VIP) level, the profile field "chargeLevel".
	/// </summary>
	public class RoleCharge
	{
		private readonly PlayerProfile profile;

		public RoleCharge(PlayerProfile profile)
		{
			this.profile = profile;
		}

		public int Level => profile.GetInt("chargeLevel");
	}

	/// <summary>
	/// The role's resonance (共鸣) state, the profile field "resonance".
	/// </summary>
	public class ResonanceInfo
	{
		private readonly PlayerProfile profile;

		public ResonanceInfo(PlayerProfile profile)
		{
			this.profile = profile;
		}

		public void Clear() => profile.SetData("resonance", new DData());
	}

	/// <summary>
	/// What the role did in the challenge dungeon today, the profile field "challengeDaily".
	/// </summary>
	public class ChallengeDungeonInfo
	{
		private readonly PlayerProfile profile;

		public ChallengeDungeonInfo(PlayerProfile profile)
		{
			this.profile = profile;
		}

		public void ResetDailyState() => profile.SetData("challengeDaily", new DData());
	}

	/// <summary>
	/// The role's tactical trial (战术演习) records, the profile field "tacticalTrial".
	/// </summary>
	public class TacticalTrialInfo
	{
		private readonly PlayerProfile profile;

		public TacticalTrialInfo(PlayerProfile profile)
		{
			this.profile = profile;
		}

		public void Clear() => profile.SetData("tacticalTrial", new DData());

		/// <summary>
		/// The last tutorial step the role has done (field tutorial).
		/// </summary>
		public int Tutorial => profile.GetData("tacticalTrial")?.QueryInt("tutorial") ?? 0;
	}

	/// <summary>
	/// The role's castle training camp (堡垒训练营), the profile field "castleTrainCamp": {train: the
	/// running training}.
	/// </summary>
	public class CastleTrainCampInfo
	{
		private readonly PlayerProfile profile;

		public CastleTrainCampInfo(PlayerProfile profile)
		{
			this.profile = profile;
		}

		/// <summary>
		/// Ends the running training.
		/// </summary>
		public void StopTrain() => profile.SetData("castleTrainCamp", profile.Part("castleTrainCamp", d => d.Remove("train")));
	}
}
