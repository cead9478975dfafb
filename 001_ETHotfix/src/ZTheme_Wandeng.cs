/*
 * Runs a zone-wide activity for the "Wandeng" theme module on a coordinating server. Public
 * request handlers resolve the period's WandengData through GetRequestData. They pass the request
 * to a private handler that changes the daily ledger, the membership coordination state or the
 * rank state, and save the module when the reply is accepted. A Scanner runs Scan on a timer: it
 * creates the current day, asks every peer game server for a seal barrier, freezes each due day
 * and locks the ranks once the period ends, saves, then mails rank rewards. Membership events that
 * arrive out of order are parked in pendingMembers and replayed once the state they depend on
 * exists; the history of each guid is keyed by version.
 */
using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
	/// <summary>
	/// Handler for WandengModule data. Its three flags and scanner are shared between the
	/// scheduling callbacks and the async scan.
	/// </summary>
	public class ZTheme_Wandeng: AZoneThemeModuleHandler<WandengModule>
	{
		public ZTheme_Wandeng()
		{
		}
		/// <summary>
		/// Used only by Claim, to draw a roll below the weight of a box's pool.
		/// </summary>
		private readonly Random random = new Random();
		/// <summary>
		/// Replaced on each OnScheduled and disposed in OnDispose, so at most one scanner drives
		/// Scan for this handler.
		/// </summary>
		private Scanner scanner;
		/// <summary>
		/// Set for the whole of ScanAsync and cleared in its finally, so timer ticks that land
		/// while a pass is still awaiting do nothing.
		/// </summary>
		private bool scanning;
		/// <summary>
		/// Checked after the awaits in ScanAsync so a disposed handler stops sealing and mailing
		/// mid-pass; OnScheduled sets it back to false.
		/// </summary>
		private bool disposed;
		protected override string ModuleName { get { return "Wandeng"; } }
		/// <summary>
		/// Creates today's ledger entry as soon as the module starts, if the period has data.
		/// </summary>
		protected override void OnStartModule()
		{
			WandengData data = GetData();
			if(data != null)
				EnsureCurrentDay(data, DateMgr.Game.Now);
		}
		protected override void OnScheduled(bool runInitEvent)
		{
			// The base call runs first, then the old scanner is disposed before a new one starts,
			// so two timers never call Scan for the same handler.
			base.OnScheduled(runInitEvent);
			disposed = false;
			scanner?.Dispose();
			WandengData data = GetData();
			if(data != null) EnsureCurrentDay(data, DateMgr.Game.Now);
			scanner = Scanner.Start(1, Scan, "ZTheme_Wandeng");
		}
		protected override void OnDispose()
		{
			disposed = true;
			scanner?.Dispose();
			scanner = null;
			base.OnDispose();
		}
		private WandengData GetData(long start = 0)
		{
			// A start of zero or below means the current period.
			if(start <= 0) start = StartTime;
			WandengData data = Module?.GetValue(ID, start);
			if(data == null) return null;
			long end = data.GetLong("periodEnd");
			// Falls back to EndTime only for the current period; data for another start with no
			// stored periodEnd gets end 0 and is treated as missing.
			if(end <= 0 && start == StartTime) end = EndTime;
			if(end <= start) return null;
			// The end is stored once, so later calls use the stored periodEnd and ignore EndTime.
			// Example: StartTime 1000, stored 0, EndTime 5000 gives periodEnd 5000 from then on.
			if(data.GetLong("periodEnd") <= 0) data.SetLong("periodEnd", end);
			return data;
		}
		private WandengData GetRequestData(DData args)
		{
			long start = args.QueryLong("start", 0);
			// A missing start is written back into args, so CheckRequest later compares the
			// filled-in value with data.StartTime.
			if(start <= 0) args.SetLong("start", start = StartTime);
			WandengData data = GetData(start);
			// Also returns null when the config is disabled or the zone is not working for that
			// start, so every public handler answers activity_unavailable.
			if(data == null || Config.Disable || !Api.Zone.IsWorking(start)) return null;
			return data;
		}
		private async ETTask<DData> SaveResult(DData result)
		{
			// Only accepted replies trigger a save; duplicates carry accepted true and are saved
			// too, while rejections are not saved here.
			if(result.QueryBoolean("accepted", false))
				await Module.SaveAsync(true);
			return result;
		}
		/// <summary>
		/// Each public handler follows the same pattern: resolve data, reject if it is unavailable,
		/// run the private handler with one Now value, then save if accepted.
		/// </summary>
		public async ETTask<DData> QueryDaily(DData args)
		{
			WandengData data = GetRequestData(args);
			if(data == null)
				return new DData("accepted", false, "reason", "activity_unavailable");
			return await SaveResult(QueryDaily(data, args, DateMgr.Game.Now));
		}
		public async ETTask<DData> QueryRank(DData args)
		{
			WandengData data = GetRequestData(args);
			if(data == null)
				return new DData("accepted", false, "reason", "activity_unavailable");
			return await SaveResult(QueryRank(data, args, DateMgr.Game.Now));
		}
		public async ETTask<DData> UpdateScore(DData args)
		{
			WandengData data = GetRequestData(args);
			if(data == null)
				return new DData("accepted", false, "reason", "activity_unavailable");
			return await SaveResult(UpdateScore(data, args, DateMgr.Game.Now));
		}
		public async ETTask<DData> ClaimBox(DData args)
		{
			WandengData data = GetRequestData(args);
			if(data == null)
				return new DData("accepted", false, "reason", "activity_unavailable");
			return await SaveResult(ClaimBox(data, args, DateMgr.Game.Now));
		}
		public async ETTask<DData> SnapshotMembers(DData args)
		{
			WandengData data = GetRequestData(args);
			if (data == null)
				return new DData("accepted", false, "reason", "activity_unavailable");
			return await SaveResult(SnapshotMembers(data, args, DateMgr.Game.Now));
		}
		public async ETTask<DData> ChangeMember(DData args)
		{
			WandengData data = GetRequestData(args);
			if (data == null)
				return new DData("accepted", false, "reason", "activity_unavailable");
			return await SaveResult(ChangeMember(data, args, DateMgr.Game.Now));
		}
		public async ETTask<DData> ConfirmWin(DData args)
		{
			WandengData data = GetRequestData(args);
			if (data == null)
				return new DData("accepted", false, "reason", "activity_unavailable");
			return await SaveResult(ConfirmWin(data, args, DateMgr.Game.Now));
		}
		public async ETTask<DData> FenceAck(DData args)
		{
			WandengData data = GetRequestData(args);
			if (data == null)
				return new DData("accepted", false, "reason", "activity_unavailable");
			return await SaveResult(FenceAck(data, args, DateMgr.Game.Now));
		}
		/// <summary>
		/// Timer callback: returns at once and starts ScanAsync as a coroutine without awaiting it.
		/// </summary>
		private void Scan()
		{
			if(scanning || disposed || Config.Disable) return;
			ScanAsync().Coroutine();
		}
		private async ETVoid ScanAsync()
		{
			scanning = true;
			try
			{
				// The matching data are copied into a list before any await, so the awaiting loops
				// do not walk Module.Datas itself. Data whose stored periodEnd is not past its
				// start (including 0) is skipped.
				List<WandengData> datas = new List<WandengData>();
				foreach(WandengData data in Module.Datas.Values)
					if(data.ThemeId == ID && data.GetLong("periodEnd") > data.StartTime)
						datas.Add(data);
				// Every period gets its current day created before sealing starts.
				foreach(WandengData data in datas)
					EnsureCurrentDay(data, DateMgr.Game.Now);
				foreach(WandengData data in datas)
				{
					if(!Api.Zone.IsWorking(data.StartTime)) continue;
					long end = data.GetLong("periodEnd");
					// 日池可在活动周期内永久结算；排名只在周期边界结算一次。
					foreach(long day in DueDays(data, DateMgr.Game.Now))
					{
						// Each due day needs a barrier from all peer servers; when it fails, or
						// the handler was disposed, the day stays unfrozen and the next scan tries
						// it again.
						if(!await RequestSealForPeriod(data.StartTime, end, day, false) || disposed) continue;
						// through is set to day + 72000 so SealDay's incomplete_barrier check
						// passes.
						SealDay(data, new DData("id", ID, "start", data.StartTime, "day", day,
							"through", day + 72000L), DateMgr.Game.Now);
					}
					// Ranks are sealed once: only after periodEnd, only while unlocked, and only
					// after a rank barrier (through = periodEnd) succeeds.
					if(DateMgr.Game.Now >= end && !data.GetRankState().QueryBoolean("locked", false)
							&& await RequestSealForPeriod(data.StartTime, end, 0, true) && !disposed)
						SealRanks(data, new DData("id", ID, "start", data.StartTime, "through", end), DateMgr.Game.Now);
					// Frozen days and the rank lock are saved before any reward mail goes out.
					await Module.SaveAsync(true);
					if(disposed) return;
					await DispatchRankRewards(data);
				}
			}
			catch(Exception e) { Log.Error(e); }
			finally { scanning = false; }
		}
		/// <summary>
		/// Uses the current StartTime and EndTime, not a stored periodEnd.
		/// </summary>
		public async ETTask<bool> RequestSealAsync(long day, bool rank)
		{
			return await RequestSealForPeriod(StartTime, EndTime, day, rank);
		}
		private async ETTask<bool> RequestSealForPeriod(long start, long end, long day, bool rank)
		{
			// Example: day 86400 gives through 158400; a rank request uses the period end instead.
			long through = rank ? end : day + 72000L;
			DData args = new DData("id", ID, "start", start, "through", through, "rank", rank);
			foreach(GameServerConfig server in App.Config.CrossServer.Servers.Values)
			{
				// Skips servers that are disabled, open at or after through, or lack a CrossServer
				// config; a server opened after the barrier time holds no data before it.
				if(server == null || server.Disable || server.OpenTime >= through || server.CrossServer == null) continue;
				CrossServerConfig zone = server.GetZoneServer(start);
				// Only servers whose zone server for this start is this coordinator are asked.
				if(zone == null || zone.Id != App.Config.CrossServer.Id) continue;
				DData result = await InnerCommand.Send(server.InnerIPPort, (ushort)InnerCmd.ZWandengSeal, args);
				// Servers are asked one at a time; any missing, unaccepted or short reply fails
				// the whole barrier. With no qualifying servers the barrier succeeds.
				if(result == null || !result.QueryBoolean("accepted", false) || result.QueryLong("through", 0) < through)
					return false;
			}
			return true;
		}
		private static RankBonusConfig GetRankReward(int themeId, DData record)
		{
			// The record's id must equal the theme id; a mismatch or a non-positive theme id
			// throws.
			if (themeId <= 0 || record.QueryInt("id", 0) != themeId)
				throw new InvalidOperationException("万灯排名奖励记录与活动ID不一致");
			// Kind "player" reads the player rank table; any other kind reads the legion table.
			RankBonusConfigCategory category = record.QueryString("kind", null) == "player"
				? (RankBonusConfigCategory)WandengPlayerRankConfigCategory.Instance
				: WandengLegionRankConfigCategory.Instance;
			if (!category.IsSupport(themeId)) throw new InvalidOperationException($"万灯排名奖表缺少活动分组Group={themeId}");
			// May return null when the table has no bonus for that rank; SendRankMail then returns
			// without sending.
			return category.GetRankBonus(themeId, record.QueryInt("rank", 0));
		}
		private async ETTask SendRankMail(DData record)
		{
			// A null config returns normally, so DispatchRankRewards marks this key as sent and no
			// mail is written.
			RankBonusConfig config = GetRankReward(ID, record);
			if (config == null) return;
			if (WandengSettings.Rewards(config).Count == 0) throw new InvalidOperationException("万灯排名奖励为空");
			DData[] rewards = config.GetBonusList();
			if (rewards == null || rewards.Length == 0) throw new InvalidOperationException("万灯排名奖励为空");
			// 邮件必须由收件角色所在的游戏服内部接口写入，避免向当前协调区误投数据库。
			string guid = record.QueryString("guid", null);
			// The target game server is derived from the recipient guid through RadixHelper.AppId.
			GameServerConfig server = GameServerConfigCategory.Instance.Get(RadixHelper.AppId(guid));
			if (server == null) throw new InvalidOperationException("万灯排名收件角色找不到游戏服：" + guid);
			// 每份邮件的Important只属于其所对应的角色，避免整批继承第一个收件角色。
			DData mail = Mail.Personal.Create(MailTitle,
				Mail.Localize("Mail_ActivityRank", Name, record.QueryInt("rank", 0)), null)
				.SetAttach(rewards, "万灯演武").SetImportant().Export();
			// The packet is a copy of the record with the mail attached, so the receiving server
			// sees rank, kind and legion together with the mail.
			DData packet = WandengDailyLedger.Clone(record);
			packet.SetData("mail", mail);
			DData result = await InnerCommand.Send(server.InnerIPPort, (ushort)InnerCmd.ZWandengRankMail, packet);
			// 目标服未返回写入确认时不能游标通过，否则下一次扫描会永久跳过该收件人。
			if (result == null || !result.QueryBoolean("accepted", false))
				throw new InvalidOperationException("万灯排名邮件未确认写入：" + guid);
		}
		private void EnsureCurrentDay(WandengData data, long now)
		{
			long end = data.GetLong("periodEnd");
			// Days are created only while now is inside [StartTime, periodEnd).
			if(now < data.StartTime || now >= end) return;
			int dayStart = DateMgr.Game.GetDayStartTime(now);
			long cutoff = dayStart + 72000;
			// Example: dayStart 0 and periodEnd 100000 give cutoff 72000 and expire min(158400,
			// 100000) = 100000, so the day is created. With periodEnd 60000, expire 60000 is not
			// past the cutoff and no day is made.
			long expire = Math.Min(dayStart + 86400 + 72000, end);
			if(expire > cutoff) WandengDailyLedger.EnsureDay(data, dayStart, cutoff, expire, WandengSettings.GuardDailyWins);
		}
		/// <summary>
		/// Returns null when the request passes; otherwise it returns the rejection to send back. A
		/// daily check also creates the day's ledger entry, using the same cutoff and expire
		/// formula as EnsureCurrentDay.
		/// </summary>
		private DData CheckRequest(WandengData data, DData args, bool daily)
		{
			long end = data.GetLong("periodEnd");
			// id and start must both match the data, so a request for an older period can never
			// touch the current one.
			if(args == null || args.QueryInt("id", 0) != data.ThemeId || args.QueryLong("start", 0) != data.StartTime)
				return Reject("wrong_period");
			if(!daily) return null;
			long day = args.QueryLong("day", 0);
			// day must be a day start, its day must overlap the period (day + 86400 past
			// StartTime), and it must begin before periodEnd.
			if(day != DateMgr.Game.GetDayStartTime(day) || day + 86400L <= data.StartTime || day >= end)
				return Reject("invalid_day");
			WandengDailyLedger.EnsureDay(data, day, day + 72000L,
				Math.Min(day + 86400L + 72000L, end), WandengSettings.GuardDailyWins);
			return null;
		}
		private DData QueryDaily(WandengData data, DData args, long now)
		{
			DData check = CheckRequest(data, args, true);
			if(check != null) return check;
			// at defaults to now; a future membership time is rejected, because history after now
			// cannot be known.
			if (args.QueryLong("at", now) > now)
				return Reject("future_membership_time");
			return Query(data, args.QueryLong("day", 0), args.QueryString("guid", null),
				args.QueryString("legion", null), args.QueryLong("at", now));
		}
		private DData ClaimBox(WandengData data, DData args, long now)
		{
			DData check = CheckRequest(data, args, true);
			if(check != null) return check;
			return Claim(data, args, now);
		}
		private DData FenceAck(WandengData data, DData args, long now)
		{
			// Any pending member event, for any guid, dated before through blocks the fence. The
			// reply echoes through so the caller can compare it.
			DData state = data.GetCoordinationState();
			DData check = CheckRequest(data, args, false);
			if(check != null) return check;
			long through = args.QueryLong("through", 0);
			DData pending = state.QueryData("pendingMembers");
			if (pending != null) foreach (KeyValuePair<string, object> item in pending)
				if (((DData)item.Value).QueryLong("at", 0) < through) return Reject("pending_member_events");
			return new DData("accepted", true, "through", through);
		}
		private DData SealDay(WandengData data, DData args, long now)
		{
			DData check = CheckRequest(data, args, true);
			if(check != null) return check;
			long day = args.QueryLong("day", 0);
			// The barrier must reach at least this day's cutoff before the day may be frozen.
			if(args.QueryLong("through", 0) < day + 72000L)
				return Reject("incomplete_barrier");
			return WandengDailyLedger.Freeze(data, day, now, WandengSettings.BoxPools());
		}
		private DData Query(WandengData data, long day, string guid, string legion, long at)
		{
			// Membership is read from history as of at, not from the live table.
			DData membership = MembershipAt(data, guid, at);
			// An explicit legion in the request overrides the one from membership history.
			if(string.IsNullOrEmpty(legion)) legion = membership?.QueryString("legion", null);
			DData info = WandengDailyLedger.GetDay(data, day);
			DData guild = WandengDailyLedger.GetLegion(data, day, legion) ?? new DData();
			guild.Set("contributionList", GetContributionList(guild));
			DData box = WandengDailyLedger.GetBox(data, day, guid) ?? new DData();
			if (box.Count > 0)
			{
				// A box keeps the day and legion it was earned in, so its contribution list comes
				// from that legion on that day, not from the queried one.
				DData boxGuild = WandengDailyLedger.GetLegion(data, box.QueryLong("day", 0), box.QueryString("legion", null));
				box.Set("contributionList", GetContributionList(boxGuild));
			}
			return new DData("accepted", true, "day", day,
				"role", WandengDailyLedger.GetRole(data, day, guid) ?? new DData(),
				"legion", guild,
				"box", box,
				"membership", WandengDailyLedger.Clone(membership) ??
					new DData("legion", string.Empty, "version", (long)0),
				"dayInfo", new DData("dailyWins", info.QueryInt("limit", 0),
					"cutoff", info.QueryLong("cutoff", 0), "expire", info.QueryLong("expire", 0),
					"frozen", info.QueryBoolean("frozen", false)),
				"rosterReady", string.IsNullOrEmpty(legion) || (guild?.QueryBoolean("snapshotTaken", false) ?? false),
				"rosterReason", (string.IsNullOrEmpty(legion) || guild?.QueryBoolean("snapshotTaken", false) == true) ? string.Empty : "missing_daily_snapshot");
		}

		private static DData[] GetContributionList(DData guild)
		{
			// Keeps only positive scores and leaves names empty for the caller to fill.
			List<DData> list = new List<DData>();
			DData contributions = guild?.QueryData("contributions");
			if (contributions != null) foreach (KeyValuePair<string, object> pair in contributions)
			{
				// Example: contributions {a:5, b:7, c:5} give the order b, a, c.
				int score = contributions.QueryInt(pair.Key, 0);
				if (score > 0) list.Add(new DData("guid", pair.Key, "name", string.Empty, "score", score));
			}
			list.Sort(CompareContributions);
			return list.ToArray();
		}
		/// <summary>
		/// Higher score first; ties go by ordinal guid, so the order is stable for the same data.
		/// </summary>
		private static int CompareContributions(DData left, DData right)
		{
			int score = right.QueryInt("score", 0).CompareTo(left.QueryInt("score", 0));
			return score == 0 ? string.CompareOrdinal(left.QueryString("guid", null), right.QueryString("guid", null)) : score;
		}

		// 保留随机数查询兼容性；roll由服务端按奖池权重随机生成。
		private DData Claim(WandengData data, DData args, long now)
		{
			long day = args.QueryLong("day", 0);
			string guid = args.QueryString("guid", null);
			DData box = WandengDailyLedger.GetBox(data, day, guid);
			if(box == null) return Reject("no_box");
			// A missing box is already rejected above; the weight comes from the pool stored on
			// the box.
			long weight = WandengDailyLedger.PoolWeight(box.QueryData("pool"));
			// NextInt64 returns a value in [0, weight), and 0 when weight is 0; the ledger maps
			// the roll onto the pool.
			long roll = random.NextInt64(weight);
			return WandengDailyLedger.ClaimBox(data, day, guid, now, roll);
		}
		private long[] DueDays(WandengData data, long now)
		{
			long end = data.GetLong("periodEnd");
			List<long> days = new List<long>();
			// Walks day starts from the day containing StartTime, one 86400 step at a time, up to
			// periodEnd.
			for(long day = DateMgr.Game.GetDayStartTime(data.StartTime); day < end; day += 86400L)
				if(day + 72000L <= now && day + 72000L < end)
				{
					DData status = WandengDailyLedger.GetDay(data, day);
					// Days already frozen are left out, so the scan does not seal them again.
					if (status == null || !status.QueryBoolean("frozen", false)) days.Add(day);
				}
			return days.ToArray();
		}
		/// <summary>
		/// Attaches a new empty map when the key is missing, so writes to the returned map persist
		/// in owner; even a read creates the entry.
		/// </summary>
		private static DData GetMap(DData owner, string key)
		{
			DData value = owner.QueryData(key);
			if(value == null) { value = new DData(); owner.SetData(key, value); }
			return value;
		}
		private static DData Reject(string reason) { return new DData("accepted", false, "reason", reason); }
		private DData SnapshotMembers(WandengData data, DData args, long now)
		{
			DData check = CheckRequest(data, args, true);
			if (check != null) return check;
			return Snapshot(data, args);
		}
		private DData ChangeMember(WandengData data, DData args, long now)
		{
			DData check = CheckRequest(data, args, true);
			if (check != null) return check;
			// Passes true, so an accepted change replays this guid's parked events.
			return MemberChanged(data, args, true);
		}
		private DData ConfirmWin(WandengData data, DData args, long now)
		{
			DData check = CheckRequest(data, args, true);
			if (check != null) return check;
			// The proof is checked against the request's day inside RecordConfirmedWin.
			return RecordConfirmedWin(data, args.QueryLong("day", 0), args.QueryData("proof"));
		}
		private DData Snapshot(WandengData data, DData args)
		{
			DData state = data.GetCoordinationState(), rank = data.GetRankState();
			DData members = args.QueryData("members");
			string legion = args.QueryString("legion", null);
			long day = args.QueryLong("day", 0), snapshotAt = args.QueryLong("snapshotAt", 0);
			DData normalized = new DData();
			// A snapshot without members or legion is rejected before anything is written.
			if (members == null || string.IsNullOrEmpty(legion)) return Reject("invalid_snapshot");
			DData current = GetMap(state, "members");
			foreach (KeyValuePair<string, object> pair in members)
			{
				DData member = pair.Value as DData;
				// One member joining after snapshotAt rejects the whole snapshot, and nothing is
				// changed.
				if (member == null || member.QueryLong("joinTime", 0) > snapshotAt) return Reject("invalid_member");
				DData clone = WandengDailyLedger.Clone(member);
				DData old = current.QueryData(pair.Key);
				// The live version is kept only if the live entry has not changed since the
				// snapshot and has the same legion, joinTime and non-empty token; otherwise the
				// ledger copy gets version 0.
				clone.SetLong("version", old != null && old.QueryLong("changedAt", 0) <= snapshotAt
					&& old.QueryString("legion", null) == legion && old.QueryLong("joinTime", 0) == member.QueryLong("joinTime", 0)
					&& SameMembershipToken(old, member) ? old.QueryLong("version", 0) : (long)0);
				normalized.SetData(pair.Key, clone);
			}
			// 新服首日截点后到达的快照不写入当日台账。
			bool newServerFirstDay = args.QueryBoolean("newServerFirstDay", false)
				&& snapshotAt >= day + 72000L
				&& snapshotAt < day + 86400L;
			DData result = newServerFirstDay
				? new DData("accepted", true, "duplicate", false, "dailySnapshotSkipped", true)
				: WandengDailyLedger.Snapshot(data, day, legion, snapshotAt,
					args.QueryBoolean("newServerFirstDay", false), normalized);
			// Rejected or duplicate snapshots return before the live table is touched.
			if (!result.QueryBoolean("accepted", false) || result.QueryBoolean("duplicate", false)) return result;
			// 实时表只补齐更新的成员；已有更新事件不会被覆盖。
			foreach (KeyValuePair<string, object> pair in members)
			{
				DData member = (DData)pair.Value, oldMember = current.QueryData(pair.Key);
				// Unknown members are created at version 0, changed at snapshotAt, with history
				// key "0".
				if (oldMember == null)
				{
					DData created = new DData("legion", legion, "joinTime", member.QueryLong("joinTime", 0), "version", (long)0,
						"changedAt", snapshotAt, "dist", member.QueryInt("dist", 0), "token", member.QueryString("token", string.Empty));
					current.SetData(pair.Key, created);
					AddMembershipHistory(data, pair.Key, created);
				}
				else if (oldMember.QueryLong("changedAt", 0) <= snapshotAt
					&& oldMember.QueryString("legion", null) == legion && member.QueryInt("dist", 0) > 0)
					oldMember.SetInt("dist", member.QueryInt("dist", 0));
			}
			// Once ranks are locked, the legion totals are frozen.
			if (!rank.QueryBoolean("locked", false)) RebuildLegion(data, legion);
			data.SetDirty();
			// 快照创建成员会释放较晚到达的系统事件。
			foreach (KeyValuePair<string, object> pair in members)
			{
				// Replay runs for every member in the snapshot, because a new live entry can
				// unblock events parked as out of order.
				ReplayPending(data, pair.Key);
				ReconcileSnapshotMembership(data, pair.Key);
			}
			return result;
		}
		private DData MemberChanged(WandengData data, DData args, bool replayPending)
		{
			DData state = data.GetCoordinationState(), rank = data.GetRankState();
			// eventId makes delivery idempotent, and guid picks the member.
			string eventId = args.QueryString("eventId", null), guid = args.QueryString("guid", null);
			long changedAt = args.QueryLong("at", 0);
			if (string.IsNullOrEmpty(eventId) || string.IsNullOrEmpty(guid)) return Reject("invalid_member_change");
			DData memberEvents = GetMap(state, "memberEvents");
			// A repeated event is accepted as a duplicate and also cleared from pending, in case a
			// parked copy remains.
			if (memberEvents.QueryBoolean(eventId, false))
			{
				if (GetMap(state, "pendingMembers").Remove(eventId)) data.SetDirty();
				return new DData("accepted", true, "duplicate", true);
			}
			DData members = GetMap(state, "members");
			DData oldMember = members.QueryData(guid);
			// Version 1 for a member not yet in the live table.
			long version = (oldMember?.QueryLong("version", 0) ?? 0) + 1;
			string oldLegion = args.QueryString("oldLegion", string.Empty), newLegion = args.QueryString("newLegion", string.Empty);
			// 早于首条归属历史的变更只记入历史，不覆盖当前归属。
			DData history = state.QueryData("memberHistory")?.QueryData(guid), firstHistory = history?.QueryData("0");
			if (firstHistory == null) firstHistory = history?.QueryData("1");
			// Example: first history changedAt 500 and an event at 400 records only a historical
			// change; the live membership stays as it is.
			if (firstHistory != null && changedAt < firstHistory.QueryLong("changedAt", 0))
			{
				DData historical = WandengDailyLedger.RecordHistoricalMemberChange(data,
					args.QueryLong("day", 0), guid, eventId, oldLegion, newLegion,
					args.QueryLong("joinTime", 0), changedAt,
					args.QueryString("token", null),
					args.QueryBoolean("newServerFirstDay", false), args.QueryInt("graceSeconds", 0));
				if (!historical.QueryBoolean("accepted", false)) return historical;
				memberEvents.SetBoolean(eventId, true);
				GetMap(state, "pendingMembers").Remove(eventId);
				data.SetDirty();
				if (replayPending) ReplayPending(data, guid);
				return historical;
			}
			// 快照已建立的同一成员的加入事件按重复处理。
			if (oldMember != null && oldMember.QueryLong("version", 0) == 0 && oldLegion.Length == 0
					&& newLegion.Length > 0 && oldMember.QueryString("legion", null) == newLegion
					&& oldMember.QueryLong("joinTime", 0) == args.QueryLong("joinTime", 0)
					&& SameMembershipToken(oldMember, args))
			{
				memberEvents.SetBoolean(eventId, true);
				GetMap(state, "pendingMembers").Remove(eventId);
				data.SetDirty();
				return new DData("accepted", true, "duplicate", true, "version", oldMember.QueryLong("version", 0));
			}
			// 乱序到达的事件先缓存，由后续成员事件或快照重放。
			if (oldMember != null && changedAt < oldMember.QueryLong("changedAt", 0))
				return DeferMember(data, args, "out_of_order_member_change");
			if (oldMember != null && oldMember.QueryString("legion", string.Empty) != oldLegion)
				return DeferMember(data, args, "out_of_order_membership");
			// The ledger must accept the change first; on rejection the live table, history and
			// event set stay unchanged.
			DData result = WandengDailyLedger.MemberChanged(data, args.QueryLong("day", 0),
				guid, oldLegion, newLegion, args.QueryLong("joinTime", 0), changedAt,
				version, args.QueryBoolean("newServerFirstDay", false),
				args.QueryInt("graceSeconds", 0), args.QueryString("token", null));
			if (!result.QueryBoolean("accepted", false)) return result;
			// dist falls back to the previous live value when the event has none.
			DData next = new DData("legion", newLegion, "joinTime", args.QueryLong("joinTime", 0), "changedAt", changedAt,
				"version", version, "dist", args.QueryInt("dist", oldMember?.QueryInt("dist", 0) ?? 0),
				"token", args.QueryString("token", string.Empty));
			members.SetData(guid, next);
			AddMembershipHistory(data, guid, next);
			ReconcileSnapshotMembership(data, guid);
			memberEvents.SetBoolean(eventId, true);
			GetMap(state, "pendingMembers").Remove(eventId);
			// Both legions are rebuilt so the member's score moves from one total to the other; an
			// empty legion name is ignored.
			if (!rank.QueryBoolean("locked", false)) { RebuildLegion(data, oldLegion); RebuildLegion(data, newLegion); }
			data.SetDirty();
			result.SetLong("version", version);
			if (replayPending) ReplayPending(data, guid);
			return result;
		}
		private DData DeferMember(WandengData data, DData args, string reason)
		{
			DData state = data.GetCoordinationState();
			// Parked by eventId, so parking the same event again replaces its copy.
			GetMap(state, "pendingMembers").SetData(args.QueryString("eventId", null), WandengDailyLedger.Clone(args));
			data.SetDirty();
			// The reply is a rejection, so SaveResult does not save right away; the parked event
			// stays only in memory, marked dirty, until the module is next saved.
			return Reject(reason);
		}
		/// <summary>
		/// Repeats passes over this guid's parked events until a pass accepts none. Every accepted
		/// path in MemberChanged removes the event from pending, so each restart has fewer entries
		/// and the loop ends.
		/// </summary>
		private void ReplayPending(WandengData data, string guid)
		{
			DData state = data.GetCoordinationState(), pending = GetMap(state, "pendingMembers");
			bool applied;
			do
			{
				applied = false;
				List<DData> events = new List<DData>();
				foreach (KeyValuePair<string, object> item in pending)
					if (((DData)item.Value).QueryString("guid", null) == guid) events.Add((DData)item.Value);
				// 按变更时间和事件ID排序残留事件。
				events.Sort(delegate(DData left, DData right)
				{
					// Oldest at first, then ordinal eventId, so replay order is the same for the
					// same set.
					int time = left.QueryLong("at", 0).CompareTo(right.QueryLong("at", 0));
					return time == 0 ? string.CompareOrdinal(left.QueryString("eventId", null), right.QueryString("eventId", null)) : time;
				});
				foreach (DData item in events)
				{
					// false stops nested replays; this loop drives the retries itself.
					DData result = MemberChanged(data, item, false);
					// 乱序事件先进入 pendingMembers；持有者自己的事件成功也会释放
					// 更晚接受的项，因此必须重扫索引直至不动点，不能只看自己的事件。
					if (result.QueryBoolean("accepted", false))
					{
						// 收集后再修改 pending，避免枚举时删除的不确定性。
						applied = true;
						break;
					}
				}
			} while (applied);
		}
		/// <summary>
		/// Each version gets one history entry; writing the same version again replaces it.
		/// </summary>
		private void AddMembershipHistory(WandengData data, string guid, DData member)
		{
			DData state = data.GetCoordinationState(), history = GetMap(GetMap(state, "memberHistory"), guid);
			history.SetData(member.QueryLong("version", 0).ToString(), WandengDailyLedger.Clone(member));
		}
		private void ReconcileSnapshotMembership(WandengData data, string guid)
		{
			DData state = data.GetCoordinationState();
			// The history passed may be null when the guid has none.
			WandengDailyLedger.ReconcileSnapshotMembership(data, guid,
				state.QueryData("memberHistory")?.QueryData(guid ?? string.Empty));
		}
		private static bool SameMembershipToken(DData left, DData right)
		{
			string a = left.QueryString("token", null), b = right.QueryString("token", null);
			// Null or empty tokens never match, even when both sides are empty.
			return !string.IsNullOrEmpty(a) && a == b;
		}

		private DData RecordConfirmedWin(WandengData data, long day, DData proof)
		{
			DData state = data.GetCoordinationState();
			// The proof must name this theme, period and day.
			if (proof == null || proof.QueryInt("id", 0) != data.ThemeId || proof.QueryLong("start", 0) != data.StartTime || proof.QueryLong("day", 0) != day)
				return Reject("wrong_confirmation_period");
			string guid = proof.QueryString("guid", null), battleId = proof.QueryString("battleId", null);
			// 只有本次提交实际新增计分键时，确认前按确认报告时间拒绝迟到的身份改变。
			DData battles = WandengDailyLedger.GetRole(data, day, guid)?.QueryData("battles");
			// Membership is checked only when the battle is not yet recorded for the role and the
			// proof says it adds a contribution.
			if (battles?.QueryData(battleId ?? string.Empty) == null && proof.QueryBoolean("contributionAdded", false))
			{
				long reportedAt = proof.QueryLong("confirmedAt", 0);
				DData pending = state.QueryData("pendingMembers");
				if (pending != null) foreach (KeyValuePair<string, object> item in pending)
				{
					DData pendingEvent = (DData)item.Value;
					// A parked event for this guid dated at or before confirmedAt means the
					// membership here may be stale, so the win is rejected.
					if (pendingEvent.QueryString("guid", null) == guid && pendingEvent.QueryLong("at", 0) <= reportedAt)
						return Reject("pending_member_events");
				}
				bool historicalMatch = false;
				DData history = state.QueryData("memberHistory")?.QueryData(guid ?? string.Empty);
				if (history != null) foreach (KeyValuePair<string, object> item in history)
				{
					DData member = (DData)item.Value;
					// First match: a history entry changed by confirmedAt with the proof's legion,
					// joinTime and token.
					if (member.QueryLong("changedAt", 0) <= reportedAt
							&& member.QueryString("legion", null) == proof.QueryString("legion", null)
							&& member.QueryLong("joinTime", 0) == proof.QueryLong("joinTime", 0)
							&& SameMembershipToken(member, proof))
					{
						historicalMatch = true;
						break;
					}
				}
				DData snapshotMember = WandengDailyLedger.GetLegion(data, day, proof.QueryString("legion", null))?.QueryData("snapshotMembers")?.QueryData(guid ?? string.Empty);
				// Second match: the member appears in that legion's daily snapshot with the same
				// joinTime and token.
				if (!historicalMatch && snapshotMember != null && snapshotMember.QueryLong("joinTime", 0) == proof.QueryLong("joinTime", 0) && SameMembershipToken(snapshotMember, proof))
					historicalMatch = true;
				if (!historicalMatch)
				{
					DData historicalEvents = WandengDailyLedger.GetRole(data, day, guid)?.QueryData("historicalMemberEvents");
					if (historicalEvents != null) foreach (KeyValuePair<string, object> item in historicalEvents)
					{
						DData member = (DData)item.Value;
						// Last match: a historical member event for the role that moved into the
						// proof's legion by confirmedAt.
						if (member.QueryLong("at", 0) <= reportedAt && member.QueryString("newLegion", null) == proof.QueryString("legion", null) && member.QueryLong("joinTime", 0) == proof.QueryLong("joinTime", 0) && SameMembershipToken(member, proof)) { historicalMatch = true; break; }
					}
				}
				if (!historicalMatch)
					return Reject("membership_not_synced");
			}
			// Reconcile runs on every path that reaches here, before the win is written.
			ReconcileSnapshotMembership(data, guid);
			return WandengDailyLedger.RecordConfirmedWin(data, day, proof);
		}
		private DData MembershipAt(WandengData data, string guid, long at)
		{
			DData state = data.GetCoordinationState();
			DData history = state.QueryData("memberHistory")?.QueryData(guid ?? string.Empty);
			DData result = null;
			if (history != null) foreach (KeyValuePair<string, object> item in history)
			{
				DData member = (DData)item.Value;
				// Picks the latest entry changed at or before at; on equal changedAt the higher
				// version wins.
				if (member.QueryLong("changedAt", 0) <= at && (result == null || member.QueryLong("changedAt", 0) > result.QueryLong("changedAt", 0)
					|| member.QueryLong("changedAt", 0) == result.QueryLong("changedAt", 0) && member.QueryLong("version", 0) > result.QueryLong("version", 0)))
					result = member;
			}
			// No history gives an empty legion at version 0, the same default Query uses.
			return WandengDailyLedger.Clone(result) ?? new DData("legion", string.Empty, "version", (long)0);
		}
		private DData QueryRank(WandengData data, DData args, long now)
		{
			DData check = CheckRequest(data, args, false);
			if (check != null) return check;
			// Defaults: kind player, offset 0, count 20.
			return QueryRank(data, args.QueryString("kind", "player"),
				args.QueryInt("offset", 0), args.QueryInt("count", 20), args.QueryString("target", null));
		}
		private DData UpdateScore(WandengData data, DData args, long now)
		{
			DData check = CheckRequest(data, args, false);
			if (check != null) return check;
			return Score(data, args);
		}
		private DData SealRanks(WandengData data, DData args, long now)
		{
			long end = data.GetLong("periodEnd");
			DData check = CheckRequest(data, args, false);
			if (check != null) return check;
			// The barrier must reach periodEnd; LockRanks also refuses before the end.
			return args.QueryLong("through", 0) >= end ? LockRanks(data, now) : Reject("incomplete_barrier");
		}
		private DData Score(WandengData data, DData args)
		{
			long end = data.GetLong("periodEnd");
			DData state = data.GetCoordinationState(), rank = data.GetRankState();
			if (rank.QueryBoolean("locked", false)) return Reject("rank_locked");
			string guid = args.QueryString("guid", null);
			int level = args.QueryInt("level", 0);
			long at = args.QueryLong("at", 0);
			// Scores must fall in [StartTime, periodEnd) and carry a positive level.
			if (string.IsNullOrEmpty(guid) || level <= 0 || at < data.StartTime || at >= end)
				return Reject("invalid_score");
			DData players = GetMap(rank, "players"), existing = players.QueryData(guid);
			// Only a higher level replaces a score. Example: existing 12 with level 12 is a
			// duplicate; level 13 replaces it and takes a new insertOrder, so it ranks behind
			// those who reached 13 earlier.
			if (existing != null && existing.QueryLong("score", 0) >= level)
				return new DData("accepted", true, "duplicate", true);
			// 分值插入代际必须进入排名状态并随活动周期保存。
			players.SetData(guid, new DData("guid", guid, "score", level, "insertOrder", NextInsertOrder(data),
				"detail", WandengDailyLedger.Clone(args.QueryData("detail")) ?? new DData(), "dist", args.QueryInt("dist", 0)));
			DData member = GetMap(state, "members").QueryData(guid);
			// Recomputes the legion the player belongs to in the live table, if any.
			RebuildLegion(data, member?.QueryString("legion", null));
			data.SetDirty();
			return new DData("accepted", true, "duplicate", false);
		}
		private void RebuildLegion(WandengData data, string legion)
		{
			DData state = data.GetCoordinationState(), rank = data.GetRankState();
			// Players without a legion are ignored.
			if (string.IsNullOrEmpty(legion)) return;
			List<DData> candidates = new List<DData>();
			DData players = GetMap(rank, "players");
			foreach (KeyValuePair<string, object> member in GetMap(state, "members"))
				if (((DData)member.Value).QueryString("legion", null) == legion)
				{
					DData player = players.QueryData(member.Key);
					// Only members currently in this legion with a positive score are counted.
					if (player != null && player.QueryLong("score", 0) > 0) candidates.Add(WandengDailyLedger.Clone(player));
				}
			candidates.Sort(CompareEntries);
			// 军团榜仅累计前十名成员。
			if (candidates.Count > 10) candidates.RemoveRange(10, candidates.Count - 10);
			long total = 0;
			// Example: twelve scored members count only their ten highest scores in total.
			foreach (DData player in candidates) total += player.QueryLong("score", 0);
			DData legions = GetMap(rank, "legions"), old = GetMap(legions, legion);
			// insertOrder is renewed only when the legion is new or its total changes, so a legion
			// keeps its tie position while its total is steady.
			if (!old.ContainsKey("score") || old.QueryLong("score", 0) != total) old.SetLong("insertOrder", NextInsertOrder(data));
			old.SetString("guid", legion);
			old.SetLong("score", total);
			old.Set("top", candidates.ToArray());
		}
		private long NextInsertOrder(WandengData data)
		{
			// 与排名数据一起随活动周期保存，周期重建时自然归零。
			DData rank = data.GetRankState();
			// checked makes an overflow throw instead of wrapping to a negative order.
			long next = checked(rank.QueryLong("insertSequence", 0) + 1);
			rank.SetLong("insertSequence", next);
			return next;
		}
		private static int CompareEntries(DData left, DData right)
		{
			int score = right.QueryLong("score", 0).CompareTo(left.QueryLong("score", 0));
			// Higher score first; on a tie, the smaller insertOrder (who got there first) ranks
			// higher.
			return score != 0 ? score : left.QueryLong("insertOrder", 0).CompareTo(right.QueryLong("insertOrder", 0));
		}
		private DData[] Entries(WandengData data, string kind)
		{
			DData rank = data.GetRankState();
			if (rank.QueryBoolean("locked", false))
				return rank.QueryDataArray(kind == "player" ? "finalPlayers" : "finalLegions", false);
			List<DData> values = new List<DData>();
			foreach (KeyValuePair<string, object> pair in GetMap(rank, kind == "player" ? "players" : "legions"))
			{
				DData entry = (DData)pair.Value;
				if (entry.QueryLong("score", 0) > 0) values.Add(WandengDailyLedger.Clone(entry));
			}
			values.Sort(CompareEntries);
			// Ranks run from 1 with no shared places; ties are broken by insertOrder.
			for (int i = 0; i < values.Count; i++) values[i].SetInt("rank", i + 1);
			return values.ToArray();
		}
		private DData QueryRank(WandengData data, string kind, int offset, int count, string target = null)
		{
			DData rank = data.GetRankState();
			if (kind != "player" && kind != "legion") return Reject("invalid_rank_kind");
			DData[] entries = Entries(data, kind);
			// 锁定后的客户端分页仍然应用同一 offset/count，否则进入脚本的总页数与当前页显示不一致。
			offset = Math.Max(0, offset);
			count = Math.Max(1, Math.Min(100, count));
			List<DData> page = new List<DData>();
			DData self = null;
			for (int i = 0; i < entries.Length; i++)
			{
				if (i >= offset && i - offset < count) page.Add(WandengDailyLedger.Clone(entries[i]));
				// self is searched across all entries, not only the page.
				if (entries[i].QueryString("guid", null) == target) self = WandengDailyLedger.Clone(entries[i]);
			}
			return new DData("accepted", true, "kind", kind, "locked", rank.QueryBoolean("locked", false),
				"total", entries.Length, "entries", page.ToArray(), "self", self ?? new DData());
		}
		private DData LockRanks(WandengData data, long now)
		{
			long end = data.GetLong("periodEnd");
			DData state = data.GetCoordinationState(), rank = data.GetRankState();
			if (now < end) return Reject("before_rank_end");
			// A second lock is a duplicate; the final arrays are not replaced.
			if (rank.QueryBoolean("locked", false)) return new DData("accepted", true, "duplicate", true);
			DData[] players = Entries(data, "player"), legions = Entries(data, "legion");
			DData members = GetMap(state, "members");
			foreach (DData legion in legions)
			{
				DData snapshot = new DData();
				// Each legion's member list is copied from the live table at lock time; this list
				// later decides who gets the legion reward.
				foreach (KeyValuePair<string, object> pair in members)
					if (((DData)pair.Value).QueryString("legion", null) == legion.QueryString("guid", null))
						snapshot.SetData(pair.Key, WandengDailyLedger.Clone((DData)pair.Value));
				legion.SetData("members", snapshot);
			}
			rank.Set("finalPlayers", players);
			rank.Set("finalLegions", legions);
			rank.SetBoolean("locked", true);
			// lockedAt is periodEnd, not the time of the lock.
			rank.SetLong("lockedAt", end);
			data.SetDirty();
			return new DData("accepted", true, "duplicate", false);
		}
		private async ETTask DispatchRankRewards(WandengData data)
		{
			// 只在最终快照已锁定后派奖；重试凭 rewardSent 中是否已有记录判断。
			DData rank = data.GetRankState();
			// Nothing is sent until LockRanks has stored the final arrays.
			if (!rank.QueryBoolean("locked", false)) return;
			DData sent = GetMap(rank, "rewardSent");
			foreach (string kind in new[] { "player", "legion" })
			{
				DData[] entries = Entries(data, kind);
				foreach (DData ranked in entries)
				{
					// 等级榜邮件属于榜上玩家；军团榜发给锁榜时的全部军团成员。
					DData recipients = kind == "player"
						? new DData(ranked.QueryString("guid", null), new DData("dist", ranked.QueryInt("dist", 0)))
						: ranked.QueryData("members");
					foreach (KeyValuePair<string, object> member in recipients)
					{
							// The key combines theme, period start, kind and guid, so one player
							// can receive both a player reward and a legion reward.
							string key = data.ThemeId + ":" + data.StartTime + ":" + kind + ":" + member.Key;
							if (sent.QueryBoolean(key, false)) continue;
							DData record = new DData("key", key, "id", data.ThemeId, "start", data.StartTime, "kind", kind,
								"guid", member.Key, "dist", ((DData)member.Value).QueryInt("dist", 0), "rank", ranked.QueryInt("rank", 0), "score", ranked.QueryLong("score", 0),
								"legion", kind == "legion" ? ranked.QueryString("guid", null) : string.Empty);
							// 邮件送达未确认返回前不持久保存已发送；重启后的同一地址会继续重试。
							// A recipient that fails is left unsent for the next scan; the others go on.
							try
							{
								await SendRankMail(record);
							}
							catch (Exception e)
							{
								Log.Error(e);
								continue;
							}
							// Sent marks are set in memory and become durable at the next
							// Module.SaveAsync, which the next scan runs for this data before
							// dispatching again.
							sent.SetBoolean(key, true);
							data.SetDirty();
					}
				}
			}
		}
	}
}
