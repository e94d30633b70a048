/*
 * Message types grouped by tens: user messages at 10, battle at 20, resources at 30, research at
 * 40, clan at 50, alliance at 60, ratings at 80 and diplomacy at 90. VIP, missions, PvP,
 * teleportation, tournaments and dynamic mines come at higher marks.
 */
namespace Assets.Model.Base.Gameplay.Messages.Data

{
    public enum MessageTypeId

    {

        UserMessage = 10,

        BattleResult = 20,

        ReinforcmentArrived,

        TroopsSentBack,



        ResourcesArrived = 30,



        TechnologyResearched = 40,



        DrawingPartResearched = 41,



        DrawingPartArrived = 42,



        ClanInvited = 50,

        ClanAccepted,

        ClanDeclined,

        ClanCancelled,



        AllianceInvited = 60,

        AllianceRequestAccepted,

        AllianceRequestDeclined,

        AllianceRemoved,

        AllianceRankChanged,

        AllianceAchievementCompleted,

        AllianceGlobalMessage,

        AllianceMemberAdded,

        AllianceMemberRankChanged,

        AllianceMemberDeleted,

        /// <summary>
        /// Implicit numbering puts RaidLocationAdded at 70, the end of the alliance run.
        /// </summary>
        RaidLocationAdded,



        WeeklyRatingWinners = 80,

        WeeklyLoyaltyWinners,



        AllianceDiplomaticStateOffered = 90,

        AllianceDiplomaticStateChanged,

        AllianceDiplomaticStateCancelled,

        AllianceDiplomaticStateTermination,

        AllianceDiplomaticStateTerminationCancelled,

        AllianceDiplomaticStateTerminationConfirmed,

        AllianceDiplomaticStateTerminated,

        AllianceDiplomaticEventStateTerminated,



        VipStatusSet = 100,



        GlobalMissionRating = 110,



        PvPRating = 120,



        ElderPlayerReturned = 121,



        AllianceAcceptedHelpMessage = 130,



        VipContinuationSucceded = 131,


        /// <summary>
        /// VipContinuationFailed is 132, and ChatBan is set to 133 right after it; an implicit
        /// member added after VipContinuationFailed would also be 133.
        /// </summary>
        VipContinuationFailed,



        ChatBan = 133,



        TeleportationSucceeded = 140,


        TeleportationFailed,


        TeleportationTargetHasMoved,


        TeleportationTargetIsInactive,



        TournamentFinish = 150,



        DynamicMineResourcesArrived = 160,

    }

}
