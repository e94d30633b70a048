/*
 * Alliance mission statistic kinds numbered 1 to 6; five names repeat AllianceAchievementTypeId
 * members, but with different values, since TroopsTrained is 1 here and 12 there.
 */
namespace Assets.Model.Base.Gameplay.Alliances.Data
{
    public enum AllianceMissionStatsType
    {
        TroopsTrained = 1,
        RaidLocationsCompleted = 2,
        ResourcesRobbed = 3,
        DailyQuestsCompleted = 4,
        TroopsKilled = 5,
        EmittersCaptured = 6,
    }
}
