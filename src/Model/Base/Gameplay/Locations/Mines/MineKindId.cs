/*
 * Mine kinds numbered 0 to 5. Uranium is 0 here, while ResourceTypeId puts Money at 0.
 */
namespace Assets.Model.Base.Gameplay.Locations.Mines

{
    public enum MineKindId

    {

        Uranium,

        Titanite,

        Money,

        GoldMoney,

        Artifact,

        Biochips

    }

}
