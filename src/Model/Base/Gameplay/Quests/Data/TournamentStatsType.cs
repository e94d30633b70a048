/*
 * Lists tournament statistic kinds. None is -1 rather than zero, and the rest run 1 to 8, then 10
 * and 11.
 */
namespace Assets.Model.Base.Gameplay.Quests.Data
{
    public enum TournamentStatsType
    {
        None = -1,
        PvP = 1,
        PvE = 2,
        TroopsTrained = 3,
        ResourcesRobbed = 4,
        TowerTroopsKilled = 5,
        BuildingsFinished = 6,
        TechnologiesFinished = 7,
        ExperienceGained = 8,
		DynamicMineResourcesCollected = 10,
		DynamicMinePvP = 11,
    }
}
