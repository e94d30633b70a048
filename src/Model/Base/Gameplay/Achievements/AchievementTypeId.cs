/*
 * Identifies achievement kinds by explicit numbers 0 to 30, grouped by blank lines into rating,
 * liberation, reinforcement, building, mining, technology, troop training, intelligence, social,
 * offer, treasure box, cyborg and invitation kinds.
 */
namespace Assets.Model.Base.Gameplay.Achievements
{
    public enum AchievementTypeId
    {
        /// <summary>
        /// Zero is RatingTop10, so an unassigned AchievementTypeId field reads as this achievement
        /// rather than as a none value.
        /// </summary>
        RatingTop10 = 0,
        RatingWin = 1,

        SectorsLiberation = 2,

        ReinforcementsSent = 3,

        FunctionalBuildings = 4,
        FunctionalBuildingsUpgrade = 5,
        DecorBuildings = 6,
        DefensiveBuildings = 7,

        ResourcesMining = 8,
        MoneyMining = 9,
        TitaniteMining = 10, 
        UraniumMining = 11,

        TechnologiesLearning = 12,
        TechnologiesUpgrading = 13,

        InfantryTroopsTraining = 14,
        ArmouredTroopsTraining = 15,
        ArtilleryTroopsTraining = 16,
        AerospaceTroopsTraining = 17,

        AttackingTroopsTraining = 18,
        DefensiveTroopsTraining = 19,

        SuccessfulIntelligence = 20,
        
        InvitedFriends = 21,
        ClanMembers = 22,

        OwnOffersAccepted = 23,
        
        TitaniumTreasureBoxes = 24,
        UraniumTreasureBoxes = 25,
        MoneyTreasureBoxes = 26,
        
        CyborgsCreated = 27,

        InvitationSent = 28,
        FriendsRegistered = 29,
        FriendsReached15 = 30,
        
    }
}
