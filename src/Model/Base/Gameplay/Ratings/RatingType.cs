namespace Assets.Model.Base.Gameplay.Ratings
{
    /// <summary>
    /// The underlying type is long, so casts to and from int need an explicit conversion.
    /// </summary>
    public enum RatingType : long
    {
        UserAttacker = 1, // "Топ нападающих"
        /// <summary>
        /// The numbers skip 8 and 9. User ratings use 1 to 7 and alliance ratings start at 10.
        /// </summary>
        UserDefender = 2,
        UserRobber = 3,
        UserOccupant = 4, // "Топ захватчиков"
        UserRaids = 5,
        UserOccupantResources = 6, // "Топ по добытым ресурсам"
        UserPvPAllTime = 7, // "Топ по урону за всё время"
        AllianceLevel = 10, // "Топ альянсов по уровню"
        AllianceTerritory = 11, // "Топ альянсов по занятым локациям"
        AllianceChallenges = 12, // "Топ альянсов по набранным очкам заданий"
        AllianceWars = 13, // "Топ альянсов по набранным очкам во время войны"
        AllianceInfluence = 14, // "Топ альянсов по занятой области"
        AlliancePureTerritory = 15, // "Топ альянсов по занятой территории"
    }
}
