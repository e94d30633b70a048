/*
 * Has three caravan capacity boost types numbered 1 to 3, so zero names no member.
 */
namespace Assets.Model.Base.Gameplay.Static.Data
{
    public enum CaravansCapacityBoostTypeId
    {
        BoostValue1 = 1,
        BoostValue2 = 2,
        BoostValue3 = 3,
    }
}
