/*
 * Artifact rareness grades numbered implicitly 0 to 3; inserting one renumbers all that follow it.
 */
namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info

{
    public enum ArtifactRareness

    {

        Regular,

        Rare,

        Unique,

        Set

    }

}
