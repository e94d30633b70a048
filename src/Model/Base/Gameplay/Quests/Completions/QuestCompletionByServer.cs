/*
 * Condition identified only by a server code.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
    public class QuestCompletionByServer
    {
        [JsonAttribute("c")]
        public QuestCompletionByServerCode Code;
    }
}
