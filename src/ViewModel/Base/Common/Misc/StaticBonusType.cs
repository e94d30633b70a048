/*
 * Ranks static bonuses in four tiers, from 0 for Silver up to 3 for Greatest.
 */
namespace Assets.ViewModel.Base.Common.Misc
{
    //#######################################################################
    public enum StaticBonusType
    {
        Silver = 0,
        Gold,
        Platiunum,
        Greatest,
    }


    //#######################################################################
}
