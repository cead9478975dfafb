/*
 * Rebuilds a home guard team from its stored data. Refresh passes the current Data back in: the
 * team is reset, then name, player flag, shape and team number are read, and one HomeGuardUnitData
 * is built per slot record in slot order. The resulting total power is written back into the data
 * as "fpower". RefreshTeam gives any slot record without an IID a fresh one and stores it in the
 * record, so later refreshes reuse the same unit id.
 */
using ETModel;

namespace ETHotfix
{
    public class HomeGuardTeamData : BattleTeamData
    {
        public override void Refresh()
        {
            RefreshHomeGuardTeamData(Data);
        }

        private void RefreshHomeGuardTeamData(DData data)
        {
            Reset(true);
            Data = data;
            Name = data.QueryString("Name");
            // A team counts as a player only when ActorId is positive and IsRobot is not set; a
            // missing IsRobot reads as false.
            IsPlayer = Data.QueryLong("ActorId") > 0 && !Data.QueryBoolean("IsRobot", false);
            var teamData = data.QueryData("team");
            m_Shape = teamData.QueryInt("Shape");
            var teamType = (TeamType)teamData.QueryInt("TeamType");
            m_TeamNo = TeamConfig.GetTeam(teamType);
            InitShape();
            m_Records = Data.QueryData("Records");
            RefreshFixedAttrs();
            RefreshTeam();
            Data.SetLong("fpower", TotalPower);
        }

        protected override void RefreshTeam()
        {
            var teamData = Data.QueryData("team");
            var slotlist = teamData.QueryDataList("SlotInfos", false);
            if (slotlist != null)
            {
                // Slot records are ordered by their Slot value before binding, so units are
                // created and bound in slot order.
                SortHelper.SortQ(slotlist, slotDb =>
                {
                    ulong sortValue = 0;
                    SortHelper.SetSortValueBits(ref sortValue, 0, 20, slotDb.QueryInt("Slot"), true);
                    return sortValue;
                }, false);
                for (int i = 0, count = slotlist.Count; i < count; i++)
                {
                    var slotDb = slotlist[i];
                    var slot = slotDb.QueryInt("Slot");
                    var unitid = slotDb.QueryInt("UnitId");
                    var iid = slotDb.QueryLong("IID");
                    // The generated IID is written back into slotDb, so the next Refresh finds it
                    // and keeps the same id and dictionary keys for this unit.
                    if (iid <= 0)
                    {
                        iid = BattleField.IDGenerater.Get();
                        slotDb.SetLong("IID", iid);
                    }
                    m_IID2Slot[iid] = slot;
                    m_ID2Unit[unitid] = iid;
                    var unitData = UnitData.Create<HomeGuardUnitData>(this, this, slotDb);
                    m_Units[iid] = unitData;
                    BindUnit(slot, unitData, true);
                }
            }
        }
    }
}
