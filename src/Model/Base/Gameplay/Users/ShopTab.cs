/*
 * Has shop tabs stored as 0 and 2, and no member holds 1.
 */
namespace Assets.Model.Base.Gameplay.Users
{
    public enum ShopTab
    {
        RegularBuildings = 0,
        DefensiveBuildings = 2,
    }
}
