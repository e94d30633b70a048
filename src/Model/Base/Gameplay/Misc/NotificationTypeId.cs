/*
 * Notification types in numbered blocks: explicit values 0 to 21, then implicit runs starting at
 * 100, 200 and 300.
 */
namespace Assets.Model.Base.Gameplay.Misc

{
    public enum NotificationTypeId

    {

        /// <summary>
        /// Other is 0 and is therefore the default value.
        /// </summary>
        Other = 0,

        SectorReconSuccessful = 1,

        SectorRaidSuccessful = 2,

        EnemyIsComing = 3,

        ReinforcementArrived = 4,

        SomeoneHasSentHisCaravansToYou = 5,

        MessageReceived = 6,

        YouHaveBeenAcceptedToTheAlliance = 7,

        YouHaveBeenRemovedFromAlliance = 8,

        DragonsArrived = 9,

        AllianceMemberAdded = 10,

        AllianceMemberRankChanged = 11,

        AllianceAchievementCompleted = 12,

        TowerReconSucessful = 13,

        TowerAttackRepulsed = 14,

        TowerAttackSucessful = 15,

        FriendAcceptGameIvitation = 16,

        FriendSendYouGift = 17,

        AllianceMissionStarted = 18,

        AllianceMissionNewStep = 19,

        TroopsArrivedToSector = 20,

        BonusWillExpireIn5Hours = 21,

        /// <summary>
        /// From BuildingFinished at 100, each member adds one, up to UserEffectExpired at 118;
        /// inserting a member inside the run shifts every later value.
        /// </summary>
        BuildingFinished = 100,


        ResearchFinished,


        SkillFinished,


        TroopsFinished,


        DailyQuestFinished,


        ResourcesConversionFinished,



        RobberyAvailable,


        DailyQuestsRefresh,


        AggressivePackExpired,


        LoyaltyProgramExpired,


        AddedNewRaidLocations,


        UnitArrived,


        CaravansCameToRecipient,


        UnitReturned,


        AvailableChestAward,


        GiftsAvailable,


        ResourceConsumptionBoostExpired,


        ResourceBoostExpired,


        UserEffectExpired,



        /// <summary>
        /// NoviceProtection is 200 and Virality is 201.
        /// </summary>
        NoviceProtection = 200,


        Virality,



        /// <summary>
        /// The run from TournamentStarted at 300 ends with GlobalEventExpiring at 304.
        /// </summary>
        TournamentStarted = 300,


        MultiplierActivated,


        TournamentClosed,


        GlobalEventStarted,


        GlobalEventExpiring

    }

}
