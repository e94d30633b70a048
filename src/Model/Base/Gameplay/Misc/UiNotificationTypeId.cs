/*
 * UI notification kinds: AllDisabled at -1, then every other member numbered implicitly from
 * QuestCompleted at 0 to CancelUnit at 74. The members fall in groups for quests, completions,
 * unit movement, profile, black market, alliance, tournaments and inventory.
 */
namespace Assets.Model.Base.Gameplay.Misc

{
    public enum UiNotificationTypeId

    {

        /// <summary>
        /// AllDisabled is the only explicit value below the run; default(UiNotificationTypeId) is
        /// QuestCompleted, not AllDisabled.
        /// </summary>
        AllDisabled = -1,



        /// <summary>
        /// No member after this line has an explicit number, so adding or removing any member
        /// renumbers every member below it; a member inserted before AvatarChanged would move it
        /// from 27 to 28.
        /// </summary>
        QuestCompleted = 0,

        GlobalMissionCompleted,

        RaidStoryCompleted,

        PersonalDailyQuestCompleted,

        AllianceDailyQuestCompleted,

        VipDailyQuestCompleted,

        QuestAwardReceived,

        GlobalMissionAwardReceived,

        DailyQuestAwardReceived,



        BuildingCompleted,

        TechnologyResearchCompleted,

        SkillResearchCompleted,

        TrainingCompleted,



        TradingUnitArrivedToMe,

        TradingUnitArrived,

        TradingUnitReturned,

        TradingUnitSent,

        BattleUnitArrivedToMe,

        BattleUnitArrived,

        ReinforcementUnitArrived,



        ReinforcementUnitArrivedToRaidLocation,



        IntelligenceUnitArrived,

        IntelligenceUnitArrivedToUser,

        UnitInBunker,

        UnitReturnedFromBunker,

        ReinforcementWasSentToMe,

        AttackWasSentToMe,



        AvatarChanged,

        NickChanged,



        ItemActivated,



        LoyalityPrizeObtained,



        TroopsResurrected,



        ReinforcementArrivedToMe,

        UnitArrivedBack,



        MorganaAttacksEmitter,

        PlayerAttacksEmitter,



        AntigenSent,



        ResourcesSentOnTower,

        GoldMoneySentOnTower,



        GoldMoneyAdded,



        TroopsMutated,



        /// <summary>
        /// The black market group spans 41 to 47.
        /// </summary>
        BlackMarketUnitWasBought,

        BlackMarketDrawingWasBought,

        BlackMarketSkinWasBought,

        BlackMarketCaravansBoostWasBought,

        BlackMarketSkillPointWasBought,

        BlackMarketExtraUsersWasBought,

        BlackMarketItemBought,



        AllianceInviteSent,

        AllianceInvitationAccepted,

        AllianceRequestAccepted,



        AllianceAchievementBonusReceived,



        MineResourcesCollected,


        FinishConversionJob,



        PvpQuestCompleted,

        PvpQuestAwardReceived,



        StaticBonusItemReceived,



        AllianceMissionStarted,



        SessionChestReceived,



        SuccesfulTeleportation,

        UnsuccesfulTeleportation,


        GemActivated,



        TournamentBonusCoeffChanged,

        TournamentAwardReceived,


        VipActivatorUsed,



        TournamentCompleted,



        FreeGiftsSent,



        InventoryUpgraded,


        InventoryDestroyed,



        ViralityRewardReceived,



        GemCrafting,



        ResetDailyActivated,

        ExpiredEffect,



        BluelightAdded,


        /// <summary>
        /// CancelUnit, the last member, is 74; a member appended here gets 75 and shifts no others.
        /// </summary>
        CancelUnit

    }

}
