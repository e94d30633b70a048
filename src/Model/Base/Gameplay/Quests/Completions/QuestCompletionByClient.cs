/*
 * Client-side condition, matched by code and parameter.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
    public class QuestCompletionByClient
    {
        [JsonAttribute("c")]
        public QuestCompletionByClientCode Code;

        [JsonAttribute("p")]
        public long Param;

        /// <summary>
        /// Finds the first in-progress client quest that has a completion with the same code and
        /// parameter. If there is one, it sends a single TryCompleteQuestCmd, even if several
        /// quests would match. The int param is compared against the long Param.
        /// </summary>
        public static void TryComplete(UserReadContext user, QuestCompletionByClientCode code, int param = 0)
        {
            Data.QuestState questState = null;
            QuestCompletion completion = null;
            foreach (var state in user.Quests.ClientStates)
            {
                if (state.StateId != Data.QuestStateId.InProgress)
                    continue;
                foreach (var stateCompletion in state.Completions)
                {
                    if(stateCompletion.ByClient.Code != code || stateCompletion.ByClient.Param != param)
                        continue;
                    completion = stateCompletion;
                    break;
                }
                if (completion == null)
                    continue;
                questState = state;
                break;
            }

            if (questState != null)
            {
                new TryCompleteQuestCmd(completion.ByClient.Code, completion.ByClient.Param).Execute();
            }
        }
    }
}
