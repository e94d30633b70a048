/*
 * Per-object artifact state: where the artifact is stored and when it was issued. Update takes
 * both fields from another instance, and CalcHash combines them into one value.
 */
using System;
using Assets.Model.Base.Gameplay.Gems;
using Json;

namespace Assets.Model.Base.Gameplay.Common.SceneObjects.Info {
    public class ArtifactObjInfo : IUpdatable<ArtifactObjInfo> {
        [JsonAttribute("s")]
        public ArtifactStorageId StorageId;
        [JsonAttribute("c")]
        public DateTime Issued;

        public void Update(UserEditContext user, ArtifactObjInfo other) {
            StorageId = other.StorageId;
            Issued = other.Issued;
        }

        public int CalcHash() {
            // Multiplication binds tighter than XOR, so this is (StorageId hash times 397) XOR the
            // Issued hash.
            return StorageId.GetHashCode() * 397 ^ Issued.GetHashCode();
        }
    }
}
