/*
 * Pairs dice-map players across game servers on the center server. Game servers push each player's
 * index and level. A player then asks for offers and picks one of them. The center server fetches
 * the picked player's match data from that player's own game server through
 * CMD_CS2G_ZONE_DICEMAP_MATCH_DATA, which a game server answers with the first handler below.
 * Offers and the current match are stored on the player and saved, so calls must come in this
 * order: update, get, select, finish. Select accepts only a guid from the latest offers, and
 * finish does nothing without a selected match.
 */
using ETModel;

namespace ETHotfix
{
    public class CMD_CS2G_ZONE_DICEMAP_MATCH_DATA: AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_CS2G_ZONE_DICEMAP_MATCH_DATA;

        public override async ETTask<DData> Handle(DData args)
        {
            // The guid string is turned into a uid to get the player, whose DiceMapInfo builds the
            // match data returned.
            var askPlayer = await SingleComponent<PlayerComponent>.Instance.GetOrLoad(RadixHelper.UID(args.QueryString("guid", null)));
            return askPlayer.DiceMapInfo.ExportMatchData();
        }
    }

    public class MSG_G2CS_ZONE_DICEMAP_UPDATE_PLAYER : AInnerMessage
    {
        public override ushort MsgID => IMSGID.MSG_G2CS_ZONE_DICEMAP_UPDATE_PLAYER;

        protected override ETTask Process(DData args)
        {
            return ZoneDiceMapMatchComponentSystem.MSG_G2CS_ZONE_DICEMAP_UPDATE_PLAYER(SingleComponent<ZoneDiceMapMatchComponent>.Instance, args);
        }
    }

    public class CMD_G2CS_ZONE_DICEMAP_GET_MATCH : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONE_DICEMAP_GET_MATCH;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDiceMapMatchComponentSystem.CMD_G2CS_ZONE_DICEMAP_GET_MATCH(SingleComponent<ZoneDiceMapMatchComponent>.Instance, args);
        }
    }
    
    public class CMD_G2CS_ZONE_DICEMAP_SELECT_MATCH : AInnerCommand
    {
        public override ushort MsgID => IMSGID.CMD_G2CS_ZONE_DICEMAP_SELECT_MATCH;

        public override ETTask<DData> Handle(DData args)
        {
            return ZoneDiceMapMatchComponentSystem.CMD_G2CS_ZONE_DICEMAP_SELECT_MATCH(SingleComponent<ZoneDiceMapMatchComponent>.Instance, args);
        }
    }

    public class MSG_G2CS_ZONE_DICEMAP_FINISH_MATCH : AInnerMessage
    {
        public override ushort MsgID => IMSGID.MSG_G2CS_ZONE_DICEMAP_FINISH_MATCH;

        protected override ETTask Process(DData args)
        {
            return ZoneDiceMapMatchComponentSystem.MSG_G2CS_ZONE_DICEMAP_FINISH_MATCH(SingleComponent<ZoneDiceMapMatchComponent>.Instance, args);
        }
    }

    [ObjectSystem]
    public class ZoneDiceMapMatchComponentAwakeSystem : AwakeSystem<ZoneDiceMapMatchComponent>
    {
        public override void Awake(ZoneDiceMapMatchComponent self)
        {
            ZoneDiceMapMatchComponentSystem.LoadAsync(self).Coroutine();
        }
    }

    [ObjectSystem]
    public class ZoneDiceMapMatchComponentLoadSystem : LoadSystem<ZoneDiceMapMatchComponent>
    {
        public override void Load(ZoneDiceMapMatchComponent self)
        {
            ZoneDiceMapMatchComponentSystem.LoadAsync(self).Coroutine();
        }
    }

    /// <summary>
    /// 周年庆骰子 on the center server: game servers tell where their players stand on the dice map
    /// (16002); a player is offered the players of the nearest levels (16003), picks one (16004)
    /// whose match data its game server gives (16001), and plays it out (16005).
    /// </summary>
    public static class ZoneDiceMapMatchComponentSystem
    {
        /// <summary>
        /// Only loads the saved players; there is no timer, so offers and matches stay until they
        /// are finished or replaced.
        /// </summary>
        public static async ETTask LoadAsync(ZoneDiceMapMatchComponent self)
        {
            self.Data = await GameplayDomain.Create<ZoneDiceMapMatch>(App.AppId);
        }

        /// <summary>
        /// Returns null when args.id is not a known player.
        /// </summary>
        private static ZoneDiceMapPlayer Player(ZoneDiceMapMatchComponent self, DData args) => self.Data.Players.GetPlayer(args.QueryString("id"));

        /// <summary>
        /// Shared by update and finish, so both record position the same way.
        /// </summary>
        private static void Stand(ZoneDiceMapPlayer player, DData args)
        {
            player.Index = args.QueryInt("index");
            player.Level = args.QueryInt("level");
        }

        /// <summary>
        /// args.id stands at args.index with args.level; args.srv is its game server.
        /// </summary>
        public static async ETTask MSG_G2CS_ZONE_DICEMAP_UPDATE_PLAYER(ZoneDiceMapMatchComponent self, DData args)
        {
            // GetOrAdd lets the first update register a player.
            ZoneDiceMapPlayer player = self.Data.Players.GetOrAdd(args.QueryString("id"));
            Stand(player, args);
            // Without args.srv the server recorded earlier is kept.
            if (args.QueryString("srv") is string srv)
            {
                player.Server = srv;
            }
            await self.Data.SaveAsync();
        }

        /// <summary>
        /// Offers args.id the DiceMapMatchSize other players nearest its level.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_ZONE_DICEMAP_GET_MATCH(ZoneDiceMapMatchComponent self, DData args)
        {
            ZoneDiceMapPlayer player = Player(self, args);
            if (player == null)
            {
                return ResponseUtil.CommonError(nameof(Localize.Data_Error));
            }
            // Sorted by level distance, nearest first; ties keep the stored order. Example: own
            // level 5 and others at 3, 8, 6 gives 6, 3, 8. With fewer players than
            // DiceMapMatchSize the list is shorter.
            List<ZoneDiceMapPlayer> offers = self.Data.Players.Players.Where(p => p != player).OrderBy(p => Math.Abs(p.Level - player.Level)).Take(CommonConfig.DiceMapMatchSize).ToList();
            // Saved so that select can only pick from these; a new get replaces the earlier
            // offers.
            player.Offers = offers.Select(p => p.Guid).ToList();
            await self.Data.SaveAsync();
            return new DData("list", offers.Select(p => new DData("ssid", p.Guid, "index", p.Index, "level", p.Level)).ToList());
        }

        /// <summary>
        /// args.id plays args.ssid, one of the players offered to it: the reply has that player's
        /// match data, asked of its game server.
        /// </summary>
        public static async ETTask<DData> CMD_G2CS_ZONE_DICEMAP_SELECT_MATCH(ZoneDiceMapMatchComponent self, DData args)
        {
            ZoneDiceMapPlayer player = Player(self, args);
            string ssid = args.QueryString("ssid");
            // An ssid that is not among the latest offers is refused, so every pick must come from
            // the last get.
            if (player == null || !player.Offers.Contains(ssid))
            {
                return ResponseUtil.CommonError(nameof(Localize.Battle_NotMatch));
            }
            ZoneDiceMapPlayer target = self.Data.Players.GetPlayer(ssid);
            // Waits on the target's game server; if the send throws, the exception leaves this
            // method before Match is set.
            DData data = await InnerCommand.Send(target.Server, IMSGID.CMD_CS2G_ZONE_DICEMAP_MATCH_DATA, new DData("guid", ssid));
            // Recorded only after the data has arrived; finish needs it to count the result.
            player.Match = ssid;
            await self.Data.SaveAsync();
            return new DData("ssid", ssid, "index", target.Index, "level", target.Level, "data", data);
        }

        /// <summary>
        /// args.id's match is over: a win (args.result 1) counts, and it stands at args.index with
        /// args.level; without a match nothing changes.
        /// </summary>
        public static async ETTask MSG_G2CS_ZONE_DICEMAP_FINISH_MATCH(ZoneDiceMapMatchComponent self, DData args)
        {
            ZoneDiceMapPlayer player = Player(self, args);
            if (player?.Match == null)
            {
                return;
            }
            // Any result other than 1 counts as a loss and adds nothing.
            player.Wins += args.QueryInt("result") == 1 ? 1 : 0;
            player.Match = null;
            // Offers are cleared, so the player must ask for offers again before the next select.
            player.Offers = new List<string>();
            Stand(player, args);
            await self.Data.SaveAsync();
        }
    }
}
