/*
 * Holds one battle skill slot's unlock state, item, level and skill ids; HasSkill requires the
 * slot unlocked and both ItemId and SkillId positive.
 */
using ETModel;

namespace ETHotfix
{
    [HideInHierarchy]
    public class EngramForgeBattleSkillSlot
    {
        public int Slot;
        public bool IsUnlock;
        public int ItemId;
        public int Level;
        public int ChildItemId;
        public int ChildLevel;
        public int ChildSkill;
        public int SkillId;

        public bool HasSkill => IsUnlock && this.ItemId > 0 && this.SkillId > 0;
    }
}
