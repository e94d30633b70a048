/*
 * Alliance achievement bonus states numbered 0 to 3, with Empty = 0 as the default.
 */
namespace Assets.Model.Base.Gameplay.Achievements
{
    public enum AllianceAchievementBonusState
    {
        Empty = 0,
        Deferred = 1,
        Active = 2,
        Applied = 3,
    }
}
