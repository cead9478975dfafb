/*
 * Models one 迷踪兽 legion as a stored entity: members, joined-player count, speed, distance, start
 * and end times, buffs and knocked-down players. InitLegionData resets a run with a speed derived
 * from JoinPlayer. GetDistance projects progress from the stored distance, start time and speed.
 * GetDownRecently and GetBuffRecently find the earliest pending timestamps, and GetRecently
 * combines them into the next event time. GetData flattens the legion into a short-keyed DData.
 */
using System;
using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// 迷踪兽战团
    /// </summary>
    public class WildRoarLegion : AGameplayEntity
    {
        /// <summary>
        /// The guid is the entity's index in its container, not a stored field.
        /// </summary>
        public string Guid => m_Index;

        public string Name
        {
            get => GetString("name");
            set => Set("name", value);
        }

        public int Icon
        {
            get => GetInt("icon");
            set => SetInt("icon", value);
        }

        public int Dist
        {
            get => GetInt("dist");
            set => SetInt("dist", value);
        }

        public List<string> Members
        {
            get => GetStringList("p1");
            set => Set("p1", value);
        }

        /// <summary>
        /// Current speed, stored as Fix64 with the scale argument 100 under "p4".
        /// </summary>
        public Fix64 NewSpeed
        {
            get => GetFix64("p4", 100);
            set => SetFix64("p4", value, 100);
        }

        public long StartTime
        {
            get => GetLong("p5");
            set => SetLong("p5", value);
        }

        public long EndTime
        {
            get => GetLong("p6");
            set => SetLong("p6", value);
        }

        public Fix64 Distance
        {
            get => GetFix64("p7", 100);
            set => SetFix64("p7", value, 100);
        }

        public DData Buffs
        {
            get => GetData("p8");
            set => SetData("p8", value);
        }

        public DData DownPlayer
        {
            get => GetData("p9");
            set => SetData("p9", value);
        }

        public int JoinPlayer
        {
            get => GetInt("p11");
            set => SetInt("p11", value);
        }

        public WildRoarLegion(DContainer container, string index, DData db, bool isDirty) : base(container, index, db, isDirty)
        {
        }

        /// <summary>
        /// Builds a fresh summary with short keys. "p" is the member count rather than the list,
        /// and "jp" is JoinPlayer. Buffs and DownPlayer are passed as they are.
        /// </summary>
        public DData GetData()
        {
            var wl = new DData();
            wl.Set("guid", Guid);
            wl.Set("name", Name);
            wl.Set("icon", Icon);
            wl.Set("dist", Dist);
            wl.Set("p", Members.Count);
            wl.Set("jp", JoinPlayer);
            wl.Set("s", NewSpeed);
            wl.Set("d", Distance);
            wl.Set("t", StartTime);
            wl.Set("bf", Buffs);
            wl.Set("dp", DownPlayer);
            return wl;
        }

        /// <summary>
        /// 战团基础速度
        /// </summary>
        /// <returns></returns>
        public Fix64 GetBaseSpeed()
        {
            //取小数点后一位 参团玩家数量
            float baseSpeed = 10f + (JoinPlayer * 0.5f);
            // Example: JoinPlayer 7 gives 10 + 3.5 = 13.5.
            return MathF.Round(baseSpeed, 1);
        }

        /// <summary>
        /// 持续加速，道具
        /// </summary>
        /// <returns></returns>
        public Fix64 GetBuffAdd()
        {
            // Adds up each buff's "a" value. A null or empty Buffs gives 0.
            if (Buffs == null || Buffs.Count == 0) return 0;
            Fix64 num = 0;
            foreach (var kv in Buffs)
            {
                var data = (DData)kv.Value;
                num += data.QueryFix64("a");
            }
            return num;
        }

        /// <summary>
        /// 计算战团现在实际时速
        /// </summary>
        /// <param name="startTime"></param>
        public void InitLegionData(long startTime)
        {
            // Uses the same formula as GetBaseSpeed, so buffs are not included in the reset speed.
            // Distance and EndTime restart at 0 from startTime.
            float baseSpeed = 10f + (JoinPlayer * 0.5f);
            NewSpeed = MathF.Round(baseSpeed, 1);
            StartTime = startTime;
            EndTime = 0;
            Distance = 0;
        }

        /// <summary>
        /// 判断玩家是否已经参加战斗
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public bool CheckJoin(string guid)
        {
            // A null or empty member list means nobody has joined.
            if (Members == null || Members.Count == 0) return false;
            return Members.Contains(guid);
        }

        /// <summary>
        /// 在指定的时间到时候
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public Fix64 GetDistance(long time)
        {
            // Linear projection: stored Distance plus elapsed time times speed. Example: Distance
            // 50, StartTime 100, time 110 and NewSpeed 13.5 give 185.
            return Distance + ((float)(time - StartTime) * NewSpeed);
        }

        /// <summary>
        /// 获取最近一次的击倒时间
        /// </summary>
        /// <returns></returns>
        public long GetDownRecently()
        {
            // DownPlayer values are read as long timestamps. The earliest one is returned, or 0
            // when there are none.
            if (DownPlayer == null || DownPlayer.Count == 0) return 0;
            long downTime = 0;
            foreach (var kv in DownPlayer)
            {
                long time = (long)kv.Value;
                // A 0 in downTime means "nothing yet", so the first value is always taken.
                // Example: values 300 and 200 give 200.
                if (downTime == 0) downTime = time;
                else if (downTime > time) downTime = time;
            }
            return downTime;
        }

        /// <summary>
        /// 获取离自己最近的一次buff到期时间
        /// </summary>
        /// <returns></returns>
        public long GetBuffRecently()
        {
            if (Buffs == null || Buffs.Count == 0) return 0;
            long buffTime = 0;
            foreach (var kv in Buffs)
            {
                var data = (DData)kv.Value;
                var list = data.QueryLongList("sq");
                // If any buff has no "sq" list, the whole result is 0, whatever the other buffs
                // hold.
                if (list == null) return 0;
                // The first entry of each buff's "sq" list is taken as its expiry, and the
                // earliest of these is kept.
                long time = list[0];
                if (buffTime == 0) buffTime = time;
                else if (buffTime > time) buffTime = time;
            }
            return buffTime;
        }

        /// <summary>
        /// 获取最近下一个节点的时间
        /// </summary>
        /// <returns></returns>
        public long GetRecently()
        {
            long downTime = GetDownRecently();
            long buffTime = GetBuffRecently();
            // 0 means "none". The result is the earlier of the two non-zero times, and 0 only when
            // both are 0.
            if (downTime == 0) return buffTime;
            if (buffTime == 0) return downTime;
            if (downTime > buffTime) return buffTime;
            return downTime;
        }

        /// <summary>
        /// 获取使用上限次数
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int GetItemUseUpperLimit(int id)
        {
            // Finds the buff entry whose key is the item id as a string and returns its "num". The
            // result is 0 when Buffs is null or has no such entry.
            var num = 0;
            if (Buffs == null) return 0;
            foreach (var kv in Buffs)
                if (kv.Key == id.ToString())
                    num = (kv.Value as DData).QueryInt("num");

            return num;
        }
    }
}
