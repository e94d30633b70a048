/*
 * Sends a quest-completion attempt to the server as "TryCompleteQuest", with the code and
 * parameter under the JSON keys "c" and "p", and reads back a boolean result.
 */
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Quests
{
    public class TryCompleteQuestCmd : UserEditCmd<TryCompleteQuestCmd.Input, bool>
    {
        public class Input
        {
            [Json.Json("c")]
            public QuestCompletionByClientCode Code;
            [Json.Json("p")]
            public long Param;
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public TryCompleteQuestCmd(QuestCompletionByClientCode code, long param)
        {
            const string commandName = "TryCompleteQuest";

            var input = new Input();
            input.Code = code;
            input.Param = param;

            Init(commandName, input);
        }

        /// <summary>
        /// Applies no user-state change and only logs the server's boolean result at warning level.
        /// </summary>
        protected override void Edit(UserEditContext user, Input input, bool output)
        {
            Log.WarnFormat("TryComplete [RESULT = {0}]", output);
        }
    }
}
