/*
 * Administrative chat message kinds with explicit values grouped by tens: enemy, war and challenge
 * requests at 1 to 7, tower events at 10 to 12, alliance achievement at 20, then single kinds at
 * 30 to 37. No member is zero, so default(AdministrativeChatMessageType) has no name.
 */
namespace Assets.Model.Base.Gameplay.Chat.Data
{
    public enum AdministrativeChatMessageType
    {
        EnemyRequestAccepted = 1,

        WarRequestAccepted = 2,
        WarRequestDeclined = 3,
        WarCanceled = 4,

        ChallengeRequestAccepted = 5,
        ChallengeRequestDeclined = 6,
        ChallengeFinished = 7,

        TowerOccuppied = 10,
        TowerUpgraded = 11,
        TowerSlotsAvailable = 12,

        AllianceAchivementReceived = 20,

        WeeklyRatingUpdated = 30,

        ResourceMinesAdded = 31,
        ArtifactMinesAdded = 32,

        UserMessage = 33,

        TowersAdded = 34,

        PvpRatingWinner = 35,

        ChatBan = 36,

        LoyaltySpecialDayAchieved = 37,
    }
}
