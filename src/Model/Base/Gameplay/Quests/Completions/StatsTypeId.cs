/*
 * Stat kinds numbered implicitly, from RatingTop10 at 0 to SuccessfulAttack at 32.
 */
namespace Assets.Model.Base.Gameplay.Quests.Completions

{
    public enum StatsTypeId

    {

        RatingTop10 = 0,


        RatingWin,



        SectorsLiberation,



        ReinforcementsSent,



        FunctionalBuildings,


        FunctionalBuildingsUpgrade,


        DecorBuildings,


        DefensiveBuildings,



        ResourcesMining,


        MoneyMining,


        TitaniteMining,


        UraniumMining,



        TechnologiesLearning,


        TechnologiesUpgrading,



        InfantryTroopsTraining,


        ArmouredTroopsTraining,


        ArtilleryTroopsTraining,


        AerospaceTroopsTraining,


        AttackingTroopsTraining,


        DefensiveTroopsTraining,



        SuccessfulIntelligence,



        InvitedFriends,


        ClanMembers,



        OwnOffersAccepted,


        TitaniumTreasureBoxes,


        UraniumTreasureBoxes,


        MoneyTreasureBoxes,


        CyborgsCreated,



        CaravansSent,





        /// <summary>
        /// Values follow declaration order with no explicit gaps, so DailyQuestCompleted is 29.
        /// Inserting a member anywhere shifts every later stat, while appending one after
        /// SuccessfulAttack gives it 33 and leaves the others unchanged.
        /// </summary>
        DailyQuestCompleted,

        AllianceDailyQuestCompleted,

        VipDailyQuestCompleted,

        SuccessfulAttack

    }

}
