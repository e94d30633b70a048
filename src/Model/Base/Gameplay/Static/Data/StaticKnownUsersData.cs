/*
 * Plain container for limits on mates, enemies, favorites, robberies, resource flow and caravans,
 * filled by the Json library. It has no logic, so any range checks on these numbers belong to the
 * code that reads them.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Json;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticKnownUsersData
    {
        /// <summary>
        /// Each attribute string is the JSON key for its field. Changing a key stops existing data
        /// from filling that field, while renaming the field itself does not.
        /// </summary>
        [JsonAttribute("f")] public int MatesLimit;
        [JsonAttribute("e")] public int EnemiesLimit;
        [JsonAttribute("b")] public int ClanEnemiesLimit;
        [JsonAttribute("x")] public int FavoriteUsersLimit;
        [JsonAttribute("a")] public int MaxExtraFavoriteUsersLimit;
        [JsonAttribute("r")] public int UserRobberyLimit;
        [JsonAttribute("ru")] public double RobberyCountUpdateHours;
        [JsonAttribute("rp")] public double MinRobbedResourcesPercentage;
        [JsonAttribute("u")] public double UserResourcesFlowLimit;
        [JsonAttribute("p")] public int UserResourceFlowLimitPeriodDays;
        [JsonAttribute("l")] public int ResourcesFlowItemsLimit;
        [JsonAttribute("rt")] public int ResourceCaravansUserDailyLimit;
        [JsonAttribute("rc")] public int ResourceCaravansTotalDailyLimit;
        [JsonAttribute("dt")] public int DrawingCaravansTotalDailyLimit;
        [JsonAttribute("c")] public int MaxCaravansCapacityBoost;
    }
}
