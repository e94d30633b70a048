/*
 * Three artifact kinds numbered implicitly 0 to 2, so Defensive is the default.
 */
namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info

{
    public enum ArtifactKindId

    {

        Defensive,

        Attacking,

        Industrial

    }

}
