namespace ETModel
{
	/// <summary>
	/// A role's trial tower progress per mode (single or all), kept in the profile field
	/// "trialTower": {"s"|"a": {storey, wave, daily, day, waves{storey: claimed stage bits},
	/// server{storey: 1 when the server-wide reward is claimed}}}.
	/// </summary>
	public class TrialTowerInfo
	{
		private const string Key = "trialTower";

		private readonly PlayerProfile profile;

		public TrialTowerInfo(PlayerProfile profile)
		{
			this.profile = profile;
		}

		/// <summary>
		/// Rank scores (boards 25 and 26): storey * 100 + wave, so a higher storey always ranks first.
		/// </summary>
		public long SingleLevel => GetStorey(true) * 100L + GetWave(true);

		public long AllLevel => GetStorey(false) * 100L + GetWave(false);

		/// <summary>
		/// The storey being climbed, from 1.
		/// </summary>
		public int GetStorey(bool single) => Mode(single).QueryInt("storey", 1);

		/// <summary>
		/// The waves cleared on the current storey.
		/// </summary>
		public int GetWave(bool single) => Mode(single).QueryInt("wave");

		public void SetLevel(bool single, int storey, int wave)
		{
			Update(single, mode =>
			{
				mode.SetInt("storey", storey);
				mode.SetInt("wave", wave);
			});
		}

		/// <summary>
		/// Stage index of a storey is reached once the storey is passed, or on it once
		/// CommonConfig.TrialTowerStageRewardIndex[index] waves are cleared; it is paid once.
		/// </summary>
		public bool CanClaimReward(bool single, int storey, int index)
		{
			int current = GetStorey(single);
			bool reached = current > storey || current == storey && GetWave(single) >= CommonConfig.TrialTowerStageRewardIndex[index];
			return reached && !CheckWaveBit(single, storey, index);
		}

		public bool CheckWaveBit(bool single, int storey, int index) => BitsHelper.CheckBit(Bits(single, "waves", storey), index);

		public void SetWaveBit(bool single, int storey, int index, bool value) => SetBit(single, "waves", storey, index, value);

		public bool CheckWaveServerBit(bool single, int storey) => Bits(single, "server", storey) != 0;

		public void SetWaveServerBit(bool single, int storey, bool value) => SetBit(single, "server", storey, 0, value);

		/// <summary>
		/// Whether the daily reward of the wave (from 0) was paid today.
		/// </summary>
		public bool CheckDailyBit(bool single, int wave) => BitsHelper.CheckBit(Daily(single), wave);

		public void SetDailyBit(bool single, int wave)
		{
			int daily = Daily(single) | 1 << wave;
			Update(single, mode =>
			{
				mode.SetInt("daily", daily);
				mode.SetInt("day", DateMgr.Game.GetDayStartTime());
			});
		}

		public void ResetDailyData(bool single) => Update(single, mode => mode.SetInt("daily", 0));

		/// <summary>
		/// The daily bits count only on the day they were set.
		/// </summary>
		private int Daily(bool single)
		{
			DData mode = Mode(single);
			return mode.QueryInt("day") == DateMgr.Game.GetDayStartTime() ? mode.QueryInt("daily") : 0;
		}

		private int Bits(bool single, string name, int storey) => Mode(single).QueryData(name)?.QueryInt(storey.ToString()) ?? 0;

		private void SetBit(bool single, string name, int storey, int index, bool value)
		{
			Update(single, mode =>
			{
				DData bits = mode.QueryData(name) ?? new DData();
				int mask = bits.QueryInt(storey.ToString());
				bits.SetInt(storey.ToString(), value ? mask | 1 << index : mask & ~(1 << index));
				mode.SetData(name, bits);
			});
		}

		private DData Mode(bool single) => profile.GetData(Key)?.QueryData(single ? "s" : "a") ?? new DData();

		/// <summary>
		/// Changes the mode's data and sets the field again, so it is saved with the role.
		/// </summary>
		private void Update(bool single, Action<DData> change)
		{
			DData data = profile.GetData(Key) ?? new DData();
			DData mode = Mode(single);
			change(mode);
			data.SetData(single ? "s" : "a", mode);
			profile.SetData(Key, data);
		}
	}
}
