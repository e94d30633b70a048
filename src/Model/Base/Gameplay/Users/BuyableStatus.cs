/*
 * Has purchase check results. CanBeBought is 0, the default, and the values 1 to 8 each name a
 * reason the purchase is refused.
 */
namespace Assets.Model.Base.Gameplay.Users
{
    public enum BuyableStatus
    {
        CanBeBought = 0,
        CannotBeBought = 1,
        NotEnoughResources = 2,
        RequiredObjectsMissing = 3,
        ObjectsOfSameGroupInProgress = 4,
        ObjectsLimitReached = 5,
        MaximumLevelReached = 6,
        ExistingObjectsOfSameTypeShouldHaveMaxLevel = 7,
        LowUserLevel = 8,
    }
}
