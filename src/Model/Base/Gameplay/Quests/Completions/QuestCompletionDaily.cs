/*
 * Daily condition that holds only a duration in minutes.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
    public class QuestCompletionDaily
    {
        [JsonAttribute("d")]
        public double DurationMinutes;
    }
}
