/*
 * Stores cup entrants as ZoneCupMember entities keyed by guid, with an extra array of 256 slots
 * for lookup by slot number. RefreshMembers must run after loading or adding members, because
 * GetMember(int) reads only the array.
 */
using System;
using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// 战纹玩家容器
    /// </summary>
    public class ZoneCupMemberContainer : AGameplayContainer
    {
        public override string DataKey => ZoneCup.SaveKey.Members;

        /// <summary>
        /// Sized for 256 entries up front. Clear empties it, but nothing shown fills it.
        /// </summary>
        public readonly List<ZoneCupMember> Ranks = new(16 * 16);

        public readonly ZoneCupMember[] Members = new ZoneCupMember[16 * 16];

        public ZoneCupMemberContainer(DDomain domain, DData db = null)
            : base(domain, db) { }

        protected override DEntity DefaultCreateChildEntity(string index, bool isDirty, DData entityDB)
        {
            return new ZoneCupMember(this, index, entityDB, isDirty);
        }

        public override void Clear()
        {
            base.Clear();
            Ranks.Clear();
            Array.Clear(Members);
        }

        public void RefreshMembers()
        {
            Array.Clear(Members);
            // Each member goes to index No - 1, so every No must lie between 1 and 256.
            foreach (ZoneCupMember member in Values) Members[member.No - 1] = member;
        }

        public ZoneCupMember GetMember(string guid)
        {
            return Query(guid) as ZoneCupMember;
        }

        public ZoneCupMember GetMember(int no)
        {
            // Numbers of 0 or below return null. Others read slot no - 1, and that slot stays null
            // until RefreshMembers has run.
            if (no <= 0) return null;
            return Members[no - 1];
        }

        public ZoneCupMember AddMember(string index, int no, int score)
        {
            return New(index, new DData("p1", no, "p2", score)) as ZoneCupMember;
        }
    }
}
