/*
 * Lists resource kinds by explicit number, with Money at 0 so it is the default; 7 to 10 are
 * unused.
 */
namespace Assets.Model.Base.Gameplay.Common

{
    public enum ResourceTypeId

    {

        Money = 0,

        Uranium = 1,

        Titanite = 2,

        GoldMoney = 3,

        Biochips = 4,

        Artifacts = 5,

        BlackCrystals = 6,

        ConstructionItems = 11

    }

}
