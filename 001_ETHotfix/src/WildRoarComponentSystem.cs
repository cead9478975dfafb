using ETModel;

namespace ETHotfix
{
	[ObjectSystem]
	public class WildRoarComponentAwakeSystem : AwakeSystem<WildRoarComponent>
	{
		public override void Awake(WildRoarComponent self)
		{
			WildRoarComponentSystem.LoadAsync(self).Coroutine();
		}
	}

	/// <summary>
	/// 迷踪兽 on the game server, one race a game day (Profile.Version is its day start; the first
	/// command of a later day clears the legions). A member signs up for the role's legion, which
	/// enters the race at its first sign-up and runs at 10 + 0.5 a signed-up member, plus what its
	/// running items add: a use of a WildRoarItemConfig item adds Speed for Time seconds, at most Max
	/// uses of it at once. The distance is settled whenever the speed changes (a sign-up, an item used
	/// or running out): the client view has the settled distance "d" at time "t" and the speed "s".
	/// </summary>
	public static class WildRoarComponentSystem
	{
		public static async ETTask LoadAsync(WildRoarComponent self)
		{
			self.Data = await GameplayDomain.Create<WildRoarData>(App.DistId);
		}

		/// <summary>
		/// Today's race, started again when the stored one is of an earlier day.
		/// </summary>
		private static WildRoarData Race(SingleComponent<WildRoarComponent> comp)
		{
			WildRoarData data = ((WildRoarComponent)comp).Data;
			int day = DateMgr.Game.GetDayStartTime();
			if (data.Profile.Version != day)
			{
				data.Profile.Version = day;
				data.Legions.Clear();
			}
			return data;
		}

		/// <summary>
		/// The role's legion in the race, its items that ran out by now taken off; null when the role
		/// has not signed up.
		/// </summary>
		private static WildRoarLegion Joined(WildRoarData data, Role role, long now)
		{
			WildRoarLegion legion = data.Legions.GetLegion(role.Legion.Guid);
			if (legion == null || !legion.CheckJoin(role.Guid))
			{
				return null;
			}
			Expire(legion, now);
			return legion;
		}

		/// <summary>
		/// Settles the distance at time and goes on from there at the speed of the members and the
		/// running items.
		/// </summary>
		private static void Move(WildRoarLegion legion, long time)
		{
			legion.Distance = legion.GetDistance(time);
			legion.StartTime = time;
			legion.NewSpeed = legion.GetBaseSpeed() + legion.GetBuffAdd();
		}

		/// <summary>
		/// Takes off, in time order, the item uses whose time is up by now.
		/// </summary>
		private static void Expire(WildRoarLegion legion, long now)
		{
			for (long time = legion.GetBuffRecently(); time > 0 && time <= now; time = legion.GetBuffRecently())
			{
				DData buffs = legion.Buffs;
				foreach (var kv in buffs.ToArray())
				{
					List<long> ends = ((DData)kv.Value).QueryLongList("sq");
					ends.RemoveAll(end => end <= time);
					SetUses(buffs, kv.Key, ends);
				}
				legion.Buffs = buffs;
				Move(legion, time);
			}
		}

		/// <summary>
		/// An item's entry in the legion's buffs: the end times "sq" of its running uses (the earliest
		/// first), their number "num" and the speed "a" they add; none when no use runs.
		/// </summary>
		private static void SetUses(DData buffs, string id, List<long> ends)
		{
			if (ends.Count == 0)
			{
				buffs.Remove(id);
				return;
			}
			double speed = WildRoarItemConfigCategory.Instance.Get(int.Parse(id)).Speed;
			buffs.SetData(id, new DData("sq", ends, "num", ends.Count, "a", speed * ends.Count));
		}

		/// <summary>
		/// 9150 报名: the role signs up for its legion; reply the legion's client view.
		/// </summary>
		public static async ETTask<DData> CMD_WILDROAR_JOIN(SingleComponent<WildRoarComponent> comp, Role role, DData args)
		{
			WildRoarData data = Race(comp);
			string guid = role.Legion.Guid;
			Legion master = data.Legions.Contains(guid) ? null : await Legion.LoadAsync(guid);
			if (master != null && master.Name == null)
			{
				return ResponseUtil.CommonError(Localize.Data_Error);
			}
			long now = DateMgr.Game.Now;
			WildRoarLegion legion = data.Legions.GetLegion(guid);
			if (legion == null)
			{
				legion = (WildRoarLegion)data.Legions.New(guid, null);
				legion.Name = master.Name;
				legion.Icon = master.Profile.Icon;
				legion.Dist = App.DistId;
				legion.Members = new List<string>();
				legion.StartTime = now;
			}
			if (legion.CheckJoin(role.Guid))
			{
				return ResponseUtil.CommonError(Localize.WildRoar_Joined);
			}
			Expire(legion, now);
			List<string> members = legion.Members;
			members.Add(role.Guid);
			legion.Members = members;
			legion.JoinPlayer++;
			Move(legion, now);
			await data.SaveAsync();
			return legion.GetData();
		}

		/// <summary>
		/// 9151: every legion of today's race and the one ahead now.
		/// </summary>
		public static async ETTask<DData> CMD_WILDROAR_GAME_DATA(SingleComponent<WildRoarComponent> comp, Role role, DData args)
		{
			WildRoarData data = Race(comp);
			long now = DateMgr.Game.Now;
			var legions = new List<DData>();
			foreach (WildRoarLegion legion in data.Legions.Values)
			{
				Expire(legion, now);
				legions.Add(legion.GetData());
			}
			await data.SaveAsync();
			return new DData("ver", data.Profile.Version, "now", now, "top", data.Legions.GetLegionTopOne(now)?.Guid, "legions", legions);
		}

		/// <summary>
		/// 9152: where the role's legion is now: distance, speed and when an item next runs out (0: none).
		/// </summary>
		public static async ETTask<DData> CMD_WILDROAR_GIT_STAGE(SingleComponent<WildRoarComponent> comp, Role role, DData args)
		{
			WildRoarData data = Race(comp);
			long now = DateMgr.Game.Now;
			WildRoarLegion legion = Joined(data, role, now);
			if (legion == null)
			{
				return ResponseUtil.CommonError(Localize.WildRoar_NotJoin);
			}
			await data.SaveAsync();
			return new DData("guid", legion.Guid, "d", legion.GetDistance(now), "s", legion.NewSpeed, "next", legion.GetBuffRecently(), "now", now);
		}

		/// <summary>
		/// 9153: uses one of item id on the role's legion.
		/// </summary>
		public static async ETTask<DData> CMD_WILDROAR_USE_ITEM(SingleComponent<WildRoarComponent> comp, Role role, DData args)
		{
			WildRoarData data = Race(comp);
			int id = args.QueryInt("id");
			WildRoarItemConfig config = WildRoarItemConfigCategory.Instance.Get(id);
			if (config == null)
			{
				return ResponseUtil.CommonError(Localize.Data_Error);
			}
			long now = DateMgr.Game.Now;
			WildRoarLegion legion = Joined(data, role, now);
			if (legion == null)
			{
				return ResponseUtil.CommonError(Localize.WildRoar_NotJoin);
			}
			if (legion.GetItemUseUpperLimit(id) >= config.Max)
			{
				return ResponseUtil.CommonError(Localize.WildRoar_UseLimit);
			}
			if (!role.CostItem(id, 1, "迷踪兽道具", true))
			{
				return ResponseUtil.CommonError(Localize.NotEnough_Item);
			}
			DData buffs = legion.Buffs ?? new DData();
			List<long> ends = buffs.QueryData(id.ToString())?.QueryLongList("sq") ?? new List<long>();
			ends.Add(now + config.Time);
			SetUses(buffs, id.ToString(), ends);
			legion.Buffs = buffs;
			Move(legion, now);
			await data.SaveAsync();
			return legion.GetData();
		}

		/// <summary>
		/// 9154: buys num (default 1) of item id at CostNum of CostId each.
		/// </summary>
		public static async ETTask<DData> CMD_WILDROAR_BUY_ITEM(SingleComponent<WildRoarComponent> comp, Role role, DData args)
		{
			int id = args.QueryInt("id");
			int num = args.QueryInt("num", 1);
			WildRoarItemConfig config = WildRoarItemConfigCategory.Instance.Get(id);
			if (config == null || num < 1)
			{
				return ResponseUtil.CommonError(Localize.Data_Error);
			}
			if (!role.CostItem(config.CostId, (long)config.CostNum * num, "迷踪兽购买", true))
			{
				return ResponseUtil.CommonError(Localize.NotEnough_Item);
			}
			role.GiveBonus(id, num, "迷踪兽购买");
			return new DData("bonus", role.ExportBonus());
		}
	}
}
