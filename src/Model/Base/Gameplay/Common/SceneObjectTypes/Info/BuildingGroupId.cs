/*
 * Building groups numbered 0 to 8 in sequence, with Hidden set apart at 100, so new groups can
 * follow 8 without touching it.
 */
namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info

{
    public enum BuildingGroupId

    {

        Administrative = 0,
        Military = 1,
        Defensive = 2,
        Resource = 3,
        DecorForSector = 4,
        DecorForWalls = 5,
        DecorForSectorAndWalls = 6,
        DecorForLand = 7,
        BlackMarket = 8,
        Hidden = 100

    }

}
