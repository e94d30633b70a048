/*
 * Troop kinds numbered 0 to 3; the enum has no Flags attribute, so All is an ordinary value and
 * not a union.
 */
namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info

{
    public enum TroopsKindId

    {

        Attacking = 0,

        Defensive = 1,

        Recon = 2,

        All = 3

    }

}
