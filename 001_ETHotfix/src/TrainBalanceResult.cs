/*
 * Handles the castle training camp settlement push for a role. It reads the "s" and "f" score
 * gains from the push arguments and ends the role's training. For each positive score it adds a
 * matching bonus entry and task record, then mails those bonuses with a send time taken from
 * "time".
 */
using ETModel;

namespace ETHotfix
{
    //堡垒训练营结算
    public class TrainBalanceResult : IPushHandler
    {
        /// <summary>
        /// The mail texts are localized once, when the handler is constructed, and are looked up by
        /// their field names.
        /// </summary>
        private readonly string Mail_CastleTrainCampTitle = Mail.Localize(nameof(TrainBalanceResult.Mail_CastleTrainCampTitle));
        private readonly string Mail_CastleTrainCampSettleContent = Mail.Localize(nameof(TrainBalanceResult.Mail_CastleTrainCampSettleContent));
        private readonly string Mail_CastleTrainCampContent = Mail.Localize(nameof(TrainBalanceResult.Mail_CastleTrainCampContent));

        public override string Name => nameof(TrainBalanceResult);
        public override async ETTask Run(Role role, DData args)
        {
            int addScoreS = args.QueryInt("s", 0);
            int addScoreF = args.QueryInt("f", 0);
            //结算放在这里修改组状态
            role.CastleTrainCampInfo.StopTrain();
            DData[] bonusInfos = null;
            // Each score maps to its own bonus id and task record id. Scores that are zero or
            // negative add nothing, and when both are, no mail is sent, although training has
            // still been stopped. For example, s=50 and f=0 gives one bonus (1135, 50) and task
            // record 1130 increased by 50.
            if (addScoreS > 0 && addScoreF > 0)
            {
                bonusInfos = new[]
                {
                    BonusInfo.Export(1135, addScoreS),
                    BonusInfo.Export(1136, addScoreF),
                };
                role.AddTaskRecord(1130, addScoreS);
                role.AddTaskRecord(1129, addScoreF);
            }
            else if (addScoreS > 0)
            {
                bonusInfos = new[] { BonusInfo.Export(1135, addScoreS) };
                role.AddTaskRecord(1130, addScoreS);
            }
            else if (addScoreF > 0)
            {
                bonusInfos = new[] { BonusInfo.Export(1136, addScoreF) };
                role.AddTaskRecord(1129, addScoreF);
            }

            if (bonusInfos != null)
            {
                // The "b" flag picks which of the two body texts is used. A missing "b" counts as
                // false and selects the settle text.
                string content = args.QueryBoolean("b", false) ? Mail_CastleTrainCampContent : Mail_CastleTrainCampSettleContent;
                MailComponentSystem.Post(Mail.Personal.Create(Mail_CastleTrainCampTitle, content, null)
                    .SetAttach(bonusInfos, "堡垒训练营", false)
                    .SetSendTime(args.QueryLong("time", 0L)), role.Guid);
            }
        }
    }
}
