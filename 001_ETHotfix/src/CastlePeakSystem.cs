using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// The game side of 众神之域 (castle peak): the player commands ask the center's god-region
	/// handlers with the role's guid as nick and this server's dist as zone. The role keeps the
	/// battle 8009 started in its profile under "castlepeak": {partid, battleno, team}.
	/// </summary>
	public static class CastlePeakSystem
	{
		private const string PartKey = "castlepeak";

		private static ETTask<DData> SendZone(Role role, ushort msgId, DData args)
		{
			args.SetString("nick", role.Guid);
			args.SetInt("zone", App.DistId);
			return Api.Zone.SendZone(msgId, args);
		}

		/// <summary>
		/// 8008: the region args.partid (9232: {partid, rank, list}) and the top 3 of every region
		/// (9231) in regions.
		/// </summary>
		public static async ETTask<DData> CMD_GODREGION_GET_ALL(CastlePeakComponent self, Role role, DData args)
		{
			DData reply = await SendZone(role, IMSGID.CMD_G2CS_GODREGION_GET_ALL, new DData("partid", args.QueryInt("partid")));
			if (ErrType.IsSuccess(reply))
			{
				var regions = new List<object>();
				foreach (GodRegionConfig config in GodRegionConfigCategory.Instance.Values)
				{
					regions.Add(await SendZone(role, IMSGID.CMD_G2CS_GODREGION_GET_TOP3, new DData("partid", config.Id)));
				}
				reply.Set("regions", regions);
			}
			return reply;
		}

		/// <summary>
		/// 8009: a battle in region args.partid with args.team (client keys, e.g. name) and the
		/// role's power; a battle the role still had ends first (9234).
		/// </summary>
		public static async ETTask<DData> CMD_GODREGION_LOAD_ENEMY(CastlePeakComponent self, Role role, DData args)
		{
			DData part = role.Profile.GetData(PartKey);
			if (part?.QueryLong("battleno") > 0)
			{
				await SendZone(role, IMSGID.MSG_G2CS_GODREGION_REMOVE_BATTLE, new DData("partid", part.QueryInt("partid")));
			}
			DData team = args.QueryData("team") ?? new DData();
			team.SetLong("power", role.CultivateData.WorldTreePower);
			DData reply = await SendZone(role, IMSGID.CMD_G2CS_GODREGION_CHECK_BATTLE, new DData("partid", args.QueryInt("partid"), "name", team.QueryString("name"), "power", team.QueryLong("power")));
			if (ErrType.IsSuccess(reply))
			{
				role.Profile.SetData(PartKey, new DData("partid", reply.QueryInt("partid"), "battleno", reply.QueryLong("battleno"), "team", team));
			}
			return reply;
		}

		/// <summary>
		/// 8010: settles the role's battle with the client's args.isWin (9235); GodRegion_State
		/// when it has none.
		/// </summary>
		public static async ETTask<DData> CMD_GODREGION_BATTLE_SETTLE(CastlePeakComponent self, Role role, DData args)
		{
			DData part = role.Profile.GetData(PartKey);
			if (!(part?.QueryLong("battleno") > 0))
			{
				return ResponseUtil.CommonError(nameof(Localize.GodRegion_State));
			}
			role.Profile.SetData(PartKey, new DData());
			DData team = part.QueryData("team");
			return await SendZone(role, IMSGID.CMD_G2CS_GODREGION_BATTLE_OVER, new DData("partid", part.QueryInt("partid"), "group", args.QueryBoolean("isWin") ? 1 : 2,
				"name", team.QueryString("name"), "power", team.QueryLong("power"), "team", team));
		}

		/// <summary>
		/// 8012: 治内统计 of the region the role hosts (9237).
		/// </summary>
		public static ETTask<DData> CMD_GODREGION_HOST_DATA(CastlePeakComponent self, Role role, DData args) => SendZone(role, IMSGID.CMD_G2CS_GODREGION_HOST_DATA, new DData());
	}
}
