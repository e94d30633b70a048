/*
 * Map cache kinds: Map at 0 and TowersMap at 1.
 */
namespace Assets.Model.Base.Gameplay.Map

{
    public enum MapCacheTypeId

    {

        Map = 0,

        TowersMap = 1

    }

}
