/*
 * Posts an alliance message addressed to the given ranks through "Alliance.SendMessage". On
 * success it writes the server's daily sent counts for the leader and the deputies into the user's
 * alliance message data, inside an edit context.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Chat
{
    public class SendAllianceMessageCmd : AllianceCmd<SendAllianceMessageCmd.Input, SendAllianceMessageCmd.Output>
    {
        public SendAllianceMessageCmd(string message, List<int> ranks)
        {
            // Sets the command's analytics category to None.
            EventCategory = EventCategory.None;
            Init("Alliance.SendMessage", new Input { Text = message, Ranks = ranks });
        }

        protected override void OnOkPartial(Output output)
        {
            using (var userContext = AppModel.EditUser())
            {
                // The record is created on first use and stamped with the normalization time; an
                // existing record keeps its original MessageSentDate.
                if (userContext.Alliance.Message == null)
                    userContext.Alliance.Message = new AllianceMessageData { MessageSentDate = userContext.Normalization.Time };
                // Both counts are overwritten with the server's values rather than incremented
                // locally.
                userContext.Alliance.Message.LeaderDailyMessagesSent = output.LeaderDailyMessagesSent;
                userContext.Alliance.Message.DeputiesDailyMessagesSent = output.DeputiesDailyMessagesSent;
            }
        }

        public class Input
        {
            [Json("t")]
            public string Text;
            [Json("r")]
            public List<int> Ranks;
        }

        public class Output
        {
            [Json("l")]
            public int LeaderDailyMessagesSent;
            [Json("d")]
            public int DeputiesDailyMessagesSent;
        }
    }
}
