/*
 * Rating outcomes numbered 1 to 4; only the first value is explicit.
 */
namespace Assets.Model.Base.Common.Analytics.Data
{
    public enum RateType
    {
        WentToStoreAfterGoodRate = 1,
        ExitAfterGoodRate,
        WentToSupportAfterBadRate,
        ExitAfterBadRate
    }
}
