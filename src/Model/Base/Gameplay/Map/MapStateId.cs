/*
 * Map states numbered implicitly 0 to 3, with Active as the default.
 */
namespace Assets.Model.Base.Gameplay.Map

{
    public enum MapStateId

    {

        Active,

        ActiveMoving,

        InactiveLocked,

        InactiveFree

    }

}
