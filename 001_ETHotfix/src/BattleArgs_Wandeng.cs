/*
 * Copies the request's "eteam" enemy team into the Wandeng battle data.
 */
using ETModel;

namespace ETHotfix
{
    public sealed class BattleArgs_Wandeng : BaseBattleArgs
    {
        protected override DData FillData(DData battleDb)
        {
            battleDb.SetData("eteam", args.QueryData("eteam"));
            return null;
        }
    }
}
