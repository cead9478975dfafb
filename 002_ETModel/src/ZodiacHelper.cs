namespace ETModel
{
	/// <summary>
	/// The role's zodiac signs. Each sign has a level and a stele level, kept in the profile as
	/// zodiac {sign: {level, stele}}; both start at 0 and rise one at a time against
	/// ZodiacLevelConfig. Replies carry the whole zodiac state.
	/// </summary>
	public class ZodiacHelper : SingleComponent<ZodiacHelper>
	{
		private const string ZodiacKey = "zodiac";

		/// <summary>
		/// 升级: sign args.id one level up, paid in the sign's item.
		/// </summary>
		public ETTask<DData> CMD_ZODIAC_UPGRADE(Player player, DData args)
		{
			return ETTask<DData>.FromResult(Upgrade(player, args.QueryInt("id"), false));
		}

		/// <summary>
		/// 圣碑升级: the stele of sign args.id one level up, paid in the sign's stele item.
		/// </summary>
		public ETTask<DData> CMD_ZODIAC_STELE_UPGRADE(Player player, DData args)
		{
			return ETTask<DData>.FromResult(Upgrade(player, args.QueryInt("id"), true));
		}

		/// <summary>
		/// 重置: every sign and stele back to 0; what their levels cost is given back, listed in
		/// the reply as refund {itemId: amount}.
		/// </summary>
		public ETTask<DData> CMD_ZODIAC_RESET(Player player, DData args)
		{
			var refund = new DData();
			foreach (var kv in player.Profile.GetData(ZodiacKey) ?? new DData())
			{
				ZodiacConfig sign = ZodiacConfigCategory.Instance.Get(int.Parse(kv.Key));
				var state = (DData)kv.Value;
				for (int level = 1; level <= state.QueryInt("level"); level++)
				{
					refund.AddInt(sign.ItemId.ToString(), ZodiacLevelConfigCategory.Instance.Get(level).Cost);
				}
				for (int level = 1; level <= state.QueryInt("stele"); level++)
				{
					refund.AddInt(sign.SteleItemId.ToString(), ZodiacLevelConfigCategory.Instance.Get(level).SteleCost);
				}
			}
			foreach (var kv in refund)
			{
				player.GiveBonus(int.Parse(kv.Key), Convert.ToInt32(kv.Value), "星座重置");
			}
			player.Profile.SetData(ZodiacKey, new DData());
			return ETTask<DData>.FromResult(new DData(ZodiacKey, new DData(), "refund", refund));
		}

		private static DData Upgrade(Player player, int id, bool stele)
		{
			ZodiacConfig sign = ZodiacConfigCategory.Instance.Get(id);
			if (sign == null)
			{
				return ResponseUtil.CommonError(nameof(Localize.Data_Error));
			}
			DData zodiac = player.Profile.GetData(ZodiacKey) ?? new DData();
			DData state = zodiac.QueryData(id.ToString()) ?? new DData();
			string key = stele ? "stele" : "level";
			ZodiacLevelConfig config = ZodiacLevelConfigCategory.Instance.Get(state.QueryInt(key) + 1);
			if (config == null)
			{
				return ResponseUtil.CommonError(nameof(Localize.Zodiac_MaxLevel));
			}
			if (!player.CostItem(stele ? sign.SteleItemId : sign.ItemId, stele ? config.SteleCost : config.Cost, stele ? "星座圣碑升级" : "星座升级", true))
			{
				return ResponseUtil.CommonError(nameof(Localize.NotEnough_Item));
			}
			state.SetInt(key, config.Id);
			zodiac.SetData(id.ToString(), state);
			player.Profile.SetData(ZodiacKey, zodiac);
			return new DData(ZodiacKey, new DData(zodiac));
		}
	}
}
