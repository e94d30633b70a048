/*
 * Alliance achievement ids numbered implicitly from 1: BrotherhoodOfSteel through Desperados are 1
 * to 11, and TroopsTrained through TowersUpgraded are 12 to 17.
 */
namespace Assets.Model.Base.Gameplay.Achievements
{
    public enum AllianceAchievementTypeId
    {
        BrotherhoodOfSteel = 1,
        Raiders,
        Overlords,
        DogsOfWar,
        Supermutants,
        TheChosen,
        Enclave,
        Spartans,
        BandOfBrothers,
        KingsRanson,
        Desperados,

        TroopsTrained,
        RaidLocationsCompleted,
        ResourcesRobbed,
        DailyQuestsCompleted,
        TroopsKilled,
        TowersUpgraded,

        /// <summary>
        /// TypeBegin and TypeEnd alias 1 and 17, the inclusive range of all ids; a member added
        /// after TowersUpgraded falls outside it unless TypeEnd moves.
        /// </summary>
        TypeBegin = BrotherhoodOfSteel,
        TypeEnd = TowersUpgraded,
    }
}
