namespace ETModel
{
	/// <summary>
	/// The role's abyss (深渊), kept in the profile field "abyss": {level: the run's next level
	/// from 1, best: the highest level passed, battle: the level started and not settled, boxes:
	/// the levels whose box is claimed}. The levels are the rows of AbyssConfig.
	/// </summary>
	public class AbyssInfo
	{
		private const string Key = "abyss";

		private readonly PlayerProfile profile;

		public AbyssInfo(PlayerProfile profile)
		{
			this.profile = profile;
		}

		public int Level => Data.QueryInt("level", 1);

		public int Best => Data.QueryInt("best");

		private DData Data => profile.GetData(Key) ?? new DData();

		private List<int> Boxes => Data.QueryIntList("boxes") ?? new List<int>();

		/// <summary>
		/// 8870: a new run from level 1; the best level and the claimed boxes stay.
		/// </summary>
		public async ETTask<DData> CMD_ABYSS_INIT(Player player, DData args)
		{
			Update(d =>
			{
				d.SetInt("level", 1);
				d.Remove("battle");
			});
			return Export();
		}

		/// <summary>
		/// 8871 {level}: the run's level is fought; Data_Error for another level.
		/// </summary>
		public async ETTask<DData> CMD_ABYSS_START(Player player, DData args)
		{
			int level = args.QueryInt("level");
			if (AbyssConfigCategory.Instance.Get(level) == null || level != Level)
			{
				return ResponseUtil.CommonError(Localize.Data_Error);
			}
			Update(d => d.SetInt("battle", level));
			return new DData("level", level);
		}

		/// <summary>
		/// 8872: the run goes on at the level after the best one (at most the last level);
		/// Data_Error when that is not ahead of the run.
		/// </summary>
		public async ETTask<DData> CMD_ABYSS_JUMP(Player player, DData args)
		{
			int level = Math.Min(Best + 1, AbyssConfigCategory.Instance.MaxLevel);
			if (level <= Level)
			{
				return ResponseUtil.CommonError(Localize.Data_Error);
			}
			Update(d =>
			{
				d.SetInt("level", level);
				d.Remove("battle");
			});
			return Export();
		}

		/// <summary>
		/// 8873 {level, win}: settles the level started. A win moves the run on; the first win of
		/// a level pays its bonus. Data_Error when the level is not the one started.
		/// </summary>
		public async ETTask<DData> CMD_ABYSS_BALANCE(Player player, DData args)
		{
			int level = args.QueryInt("level");
			AbyssConfig config = AbyssConfigCategory.Instance.Get(level);
			if (config == null || level != Data.QueryInt("battle"))
			{
				return ResponseUtil.CommonError(Localize.Data_Error);
			}
			bool win = args.QueryBoolean("win");
			bool first = win && level > Best;
			if (first)
			{
				player.GiveBonus(config.GetBonusInfos(), "深渊");
			}
			Update(d =>
			{
				d.Remove("battle");
				if (win)
				{
					d.SetInt("level", level + 1);
				}
				if (first)
				{
					d.SetInt("best", level);
				}
			});
			DData reply = Export();
			reply.SetBoolean("win", win);
			reply.SetData("bonus", player.Role.ExportBonus());
			return reply;
		}

		/// <summary>
		/// 8874 {level}: the box of a level passed, once; Data_Error when the level has no box or
		/// is not passed, Reward_Claimed the second time.
		/// </summary>
		public async ETTask<DData> CMD_ABYSS_LEVELBOX(Player player, DData args)
		{
			int level = args.QueryInt("level");
			AbyssConfig config = AbyssConfigCategory.Instance.Get(level);
			if (config == null || config.BoxId <= 0 || level > Best)
			{
				return ResponseUtil.CommonError(Localize.Data_Error);
			}
			if (Boxes.Contains(level))
			{
				return ResponseUtil.CommonError(Localize.Reward_Claimed);
			}
			player.GiveBonus(new List<BonusInfo> { ClaimBox(config) }, "深渊宝箱");
			return new DData("bonus", player.Role.ExportBonus());
		}

		/// <summary>
		/// Marks the box of every level passed and not claimed as claimed, and gives back the boxes.
		/// </summary>
		public List<BonusInfo> ClaimPassedBoxes()
		{
			var boxes = new List<BonusInfo>();
			foreach (AbyssConfig config in AbyssConfigCategory.Instance.Values)
			{
				if (config.BoxId > 0 && config.Id <= Best && !Boxes.Contains(config.Id))
				{
					boxes.Add(ClaimBox(config));
				}
			}
			return boxes;
		}

		private BonusInfo ClaimBox(AbyssConfig config)
		{
			List<int> boxes = Boxes;
			boxes.Add(config.Id);
			Update(d => d.Set("boxes", boxes));
			return new BonusInfo { ClassId = config.BoxId, Amount = config.BoxNum };
		}

		private DData Export() => new DData("level", Level, "best", Best, "boxes", Boxes);

		/// <summary>
		/// Changes the abyss data and sets the field again, so it is saved with the role.
		/// </summary>
		private void Update(Action<DData> change) => profile.SetData(Key, profile.Part(Key, change));
	}

	/// <summary>
	/// An abyss level (Id): the bonus of its first win (BonusIdN/BonusNumN) and its box (BoxId x BoxNum,
	/// none when BoxId is 0).
	/// </summary>
	public class AbyssConfig : IConfig
	{
		public int BoxId => QueryInt("BoxId");

		public int BoxNum => QueryInt("BoxNum");

		public AbyssConfig()
		{
			m_HasBonus = true;
		}
	}

	[ConfigAttribute(-1073741568)]
	public class AbyssConfigCategory : ACategory<AbyssConfig>
	{
		public static AbyssConfigCategory Instance;

		public override Type ConfigType => typeof(AbyssConfig);

		public override string ConfigFile => "AbyssConfig";

		public int MaxLevel => dict.Keys.DefaultIfEmpty().Max();

		public override void EndInit() => Instance = this;
	}
}
