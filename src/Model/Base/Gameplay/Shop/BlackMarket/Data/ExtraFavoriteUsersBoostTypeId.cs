/*
 * Holds a single boost type, BoostValue1 = 1, so zero names no member.
 */
namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    public enum ExtraFavoriteUsersBoostTypeId
    {
        BoostValue1 = 1,
    }
}
