/*
 * Serialised stats condition: a type, a required value and level bounds, with no logic.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
    public class QuestCompletionByStats
    {
        [JsonAttribute("t")]
        public StatsTypeId StatsTypeId;

        [JsonAttribute("g")]
        public int GameCenterAchievementId;

        [JsonAttribute("v")]
        public double ValueRequired;

        [JsonAttribute("l")]
        public int Level;

        [JsonAttribute("m")]
        public int MaxLevel;
    }
}
