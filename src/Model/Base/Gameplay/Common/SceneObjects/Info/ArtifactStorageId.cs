/*
 * Artifact storage places: None at -1, then Active 0, TemporaryStorage 1 and Storage 2.
 */
namespace Assets.Model.Base.Gameplay.Common.SceneObjects.Info

{
    public enum ArtifactStorageId

    {

        None = -1,

        Active,

        TemporaryStorage,

        Storage

    }

}
