/*
 * Sends push notifications to players who are offline. Device tokens are stored in a Redis hash
 * keyed by guid, and every send skips when App.DebugTrue() holds. PushToRolesAsync filters guids
 * against each player's opt-out flags. Two scheduled paths read per-config Redis hashes of pending
 * guids. The hourly event pushes entries whose stored time has passed and then deletes them. A
 * daily ChainTimer, rebuilt on Awake and Load, fires at configured second offsets and pushes to
 * every listed offline guid.
 */
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
	[ObjectSystem]
	public class PushNotificationAwakeSystem : AwakeSystem<PushNotificationComponent>
	{
		public override void Awake(PushNotificationComponent self)
		{
			self.Awake();
		}
	}

	[ObjectSystem]
	public class PushNotificationLoadSystem : LoadSystem<PushNotificationComponent>
	{
		public override void Load(PushNotificationComponent self)
		{
			self.Load();
		}
	}

	public static class PushNotificationSystem
	{
		public const string RolePushToken = "r_token"; //玩家推送token

		/// <summary>
		/// Fire-and-forget write: the token becomes the value of the guid's field in the shared
		/// token hash that the batch pushes read.
		/// </summary>
		public static void SetToken(this PushNotificationComponent self, string guid, string token)
		{
			Redis.USER.SetHashAsync(RolePushToken, guid, token).Coroutine();
		}
		public static void PushToRole(this PushNotificationComponent self, Role role, string title, string content)
		{
			if (App.DebugTrue()) return;
			// Uses the token held on the role's profile rather than the Redis hash.
			self.PushNotification(role.SerProfile.FirebaseToken, title, content);
		}

		public static void PushNotification(this PushNotificationComponent self, string token, string title, string content)
		{
			if (App.DebugTrue()) return;
			self.PN?.Push(token, title, content);
		}

		//type=UpdateConst.PushType_
		public static async ETTask PushToRolesAsync(this PushNotificationComponent self, int type, string[] guids)
		{
			// An unknown type or an empty guid array ends the call before any Redis read.
			PushNotificationTextConfig config = PushNotificationTextConfigCategory.Instance.Get(type);
			if (config == null || guids.Length == 0) return;
			// The loop assumes the returned tokens line up index-for-index with guids.
			List<string> tokens = await Redis.USER.GetMultiHashAsync(RolePushToken, guids);
			int count = 0;
			for (int i = 0; i < guids.Length; i++)
			{
				string token = tokens[i];
				if (string.IsNullOrEmpty(token)) continue;
				Player player = PlayerComponent.Instance.Get(RadixHelper.UID(guids[i]));
				if (player != null)
				{
					// Players who are connected are skipped, and so are online players whose
					// CheckPushNotificationSave rejects this type.
					if (player.IsConnected) continue;
					if (!player.CheckPushNotificationSave(type)) continue;
				}
				else
				{
					// For a player who is not loaded, the stored "pns" profile field is an int
					// bitmask, and a set bit for this type means skip. A missing field means the
					// push is sent.
					string pns = await Redis.USER.GetHashAsync(RedisConst.GenerateKey(guids[i], "profile"), "pns");
					if (pns != null)
					{
						if (BitsHelper.CheckBit(Redis.Deserialize<int>(pns), type)) continue;
					}
				}
				// Kept tokens are compacted to the front in place. For example, with tokens [a,
				// "", c] and a connected first player, the list becomes [c, "", c], count is 1,
				// and RemoveRange trims it to [c].
				tokens[count++] = token;
			}
			tokens.RemoveRange(count, tokens.Count - count);
			if (tokens.Count > 0)
			{
				self.PushNotifications(tokens, config.Title, config.Content);
			}
		}

		public static void PushNotifications(this PushNotificationComponent self, List<string> tokens, string title, string content)
		{
			if (App.DebugTrue()) return;
			self.PN?.Push(tokens, title, content);
		}

		public static void Awake(this PushNotificationComponent self)
		{
			// PN and the timer are only set up when DisableGooglePush is false. Otherwise PN stays
			// unset and the ?. calls send nothing.
			var settings = App.Options.Settings;
			if (settings.DisableGooglePush == false)
			{
				self.PN = new NonePushNotification();
				self.LoadChainTimer();
			}
		}

		public static void Load(this PushNotificationComponent self)
		{
			// Load rebuilds the timer unconditionally, so config changes take effect after a
			// reload.
			self.LoadChainTimer();
		}

		#region 定时推送Notification


		/// <summary>
		/// 每小时推送已到时间的Notification
		/// </summary>
		/// <param name="self">Self.</param>
		public async static void OnHourEvent(this PushNotificationComponent self)
		{
			if (App.DebugTrue()) return;
			var cfgs = PushNotificationTextConfigCategory.Instance.Values;
			foreach (var cfg in cfgs)
			{
				if (cfg.Hour)
				{
					var romoteKey = RedisConst.PUSH_KEY("push_noti", cfg.Id);
					// Only configs flagged Hour are read. Each hash field maps a guid to a due
					// time that is compared against DateMgr.Game.Now.
					if (await Redis.USER.GetHashAllAsync(romoteKey) is Dictionary<string, string> guids && guids.Count > 0)
					{
						// After the push, the selected guids are removed from the hash whether or
						// not a token was found, so each entry fires at most once.
						string[] guidArray = SelectDueNotificationGuids(guids, DateMgr.Game.Now);
						if (guidArray.Length > 0)
						{
							List<string> tokens = await Redis.USER.GetMultiHashAsync(RolePushToken, guidArray);
							if (tokens.Count > 0)
							{
								self.PushNotifications(tokens, cfg.Title, cfg.Content);
							}
							//推送后清除已推送的记录
							Redis.USER.RemoveMultiHashAsync(romoteKey, guidArray).Coroutine();
						}
					}
				}
			}
		}

		/// <summary>
		/// 选出不在线且推送时间已到的guid
		/// </summary>
		/// <param name="guids">Guids.</param>
		/// <param name="now">Now.</param>
		private static string[] SelectDueNotificationGuids(Dictionary<string, string> guids, long now)
		{
			List<string> list = Pools.GetList<string>();
			try
			{
				foreach (var item in guids)
				{
					Player player = PlayerComponent.Instance.Get(RadixHelper.UID(item.Key));
					if (player == null || !player.IsConnected)
					{
						// Values that are non-numeric, zero or still in the future are not
						// selected, and they stay in the hash for a later hour.
						if (int.TryParse(item.Value, out int second) && second > 0 && second <= now)
						{
							list.Add(item.Key);
						}
					}
				}
				// The list is copied to an array first, because the finally block returns the
				// pooled list.
				return list.ToArray();
			}
			finally
			{
				Pools.Release(list);
			}
		}
		#endregion 每小时一次定时推送Notification (已经放弃9，15，21推送时间 ，只保留最简单的定时推送)


		#region 根据指定时间节点定时推送Notification

		public static void OnTimer(ChainTimer timer)
		{
			// The node's State is the config id that was attached in LoadChainTimer.
			int type = timer.State;
			PushNotification(type);
		}

		private static async void PushNotification(int type)
		{
			PushNotificationTextConfig cfg = PushNotificationTextConfigCategory.Instance.Get(type);
			if (cfg == null) return;
			// An empty or null DaysOfWeek means every day.
			if (cfg.DaysOfWeek?.Length > 0)
			{
				int week = DateMgr.Game.GetDayOfWeek();
				if (!ListHelper.Contains(cfg.DaysOfWeek, week)) return;
			}
			// Unlike the hourly path, these hash entries are not deleted, so the same offline
			// guids are pushed again at each matching node.
			List<string> guids = await Redis.USER.GetHashKeysAsync(RedisConst.PUSH_KEY("push_noti", type));
			guids.RemoveAll(delegate (string guid)
			{
				Player player = PlayerComponent.Instance.Get(RadixHelper.UID(guid));
				return player != null && player.IsConnected;
			});
			if (guids.Count == 0) return;
			List<string> tokens = await Redis.USER.GetMultiHashAsync(RolePushToken, guids.ToArray());
			//当数据不为空时开始发送通知
			if (tokens.Count > 0)
			{
				SingleComponent<PushNotificationComponent>.Instance.PushNotifications(tokens, cfg.Title, cfg.Content);
			}
		}

		private static void LoadChainTimer(this PushNotificationComponent self)
		{
			// The old timer is disposed first, so repeated Load calls do not stack timers.
			self.Timer?.Dispose();
			int start = DateMgr.Game.GetDayStartTime();
			// The daily chain starts at the start of the game day and always includes a node at
			// offset 0 with state 0.
			self.Timer = ChainTimer.Create($"PushNotificationComponent")
				.SetTime(start).SetInterval(1, TimeUnitType.Day)
				.ConfigDebug(true).ConfigSkipNode(true)
				.AddNode(0, 0);
			List<(int other, int id)> list = Pools.GetList<(int other, int id)>();
			foreach (var cfg in PushNotificationTextConfigCategory.Instance.Values)
			{
				// OtherTime is a second offset that takes precedence over Hours. For example,
				// Hours {9, 21} on config 5 adds nodes (32400, 5) and (75600, 5).
				if (cfg.OtherTime > 0)
				{
					list.Add((cfg.OtherTime, cfg.Id));
				}
				else if (cfg.Hours?.Length > 0)
				{
					for (int i = 0, size = cfg.Hours.Length; i < size; i++)
					{
						list.Add((cfg.Hours[i] * 3600, cfg.Id));
					}
				}
			}
			if (list.Count > 0)
			{
				// Nodes are added in the order given by SortTime.
				SortHelper.SortQ(list, SortTime, true);
				foreach (var item in list)
				{
					self.Timer.AddNode(item.other, item.id);
				}
			}
			Pools.Release(list);
			self.Timer.SetHandler(OnTimer).Start();
		}

		private static ulong SortTime((int other, int id) info)
		{
			// Only the offset goes into the key's low 32 bits, so the config id plays no part in
			// the order.
			ulong sortValue = 0;
			SortHelper.SetSortValueBits(ref sortValue, 0, 32, info.other, false);
			return sortValue;
		}
		#endregion 根据指定时间节点定时推送Notification
	}
}
