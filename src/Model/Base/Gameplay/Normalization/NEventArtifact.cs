/*
 * Handles an artifact's expiry after resources are normalized to it: drops the artifact from the
 * user's artifacts and layout, and for an active one recomputes construction acceleration as of
 * the event time.
 */
namespace Assets.Model.Base.Gameplay.Normalization {
    using System;
    using Artifacts;
    using Common.SceneObjects;
    using Common.SceneObjects.Info;

    public class NEventArtifact : NEvent {
        private readonly SceneObject _artifact;

        public NEventArtifact(SceneObject artifact, DateTime time) : base(time) {
            _artifact = artifact;
        }

        protected override void PostProcess(UserEditContext cx, DateTime fromTime) {
            // Only a warning; the removal below still runs for such artifacts.
            if (_artifact.ArtifactInfo.StorageId == ArtifactStorageId.None || _artifact.ArtifactInfo.StorageId == ArtifactStorageId.Storage) {
                Log.WarnFormat("Event fired for non-active or non-temporary artifact {0} for {1}", _artifact.Id, cx.Id);
            }
            
            UserArtifactData artifactData = cx.ArtifactData;
            artifactData.Artifacts.Remove(_artifact.Id);
            var artifactsLayout = artifactData.ArtifactsLayout;
            // Just the first layout slot holding the id is reset to 0.
            for (int i = 0; i < artifactsLayout.Count; i++) {
                if (artifactsLayout[i] == _artifact.Id) {
                    artifactsLayout[i] = 0;
                    break;
                }
            }

            // active artifact expired
            if (_artifact.ArtifactInfo.StorageId != ArtifactStorageId.None && _artifact.ArtifactInfo.StorageId != ArtifactStorageId.Storage) {
                cx.ConstructionData.UpdateAcceleration(cx, Time);
            }
        }
    }
}
