/*
 * Has raid location bonus kinds. Attacking 0 and Defensive 1 match RaidLocationKindId, and Refresh
 * is 2.
 */
namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    public enum RaidLocationBonusKindId
    {
        Attacking = 0,
        Defensive = 1,
        Refresh = 2,
    }
}
