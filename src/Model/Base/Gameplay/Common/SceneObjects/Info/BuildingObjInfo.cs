/*
 * Per-object building state: the broken flag, local resource storage and last collection time.
 * Update overwrites all three together, and CalcHash folds them into one value.
 */
using System;
using Json;

namespace Assets.Model.Base.Gameplay.Common.SceneObjects.Info {
    public class BuildingObjInfo : IUpdatable<BuildingObjInfo> {
        [JsonAttribute("b")]
        public bool Broken;
        [JsonAttribute("s")]
        public Resources LocalStorage;
        [JsonAttribute("c")]
        public DateTime? LastTimeCollected;

        public void Update(UserEditContext user, BuildingObjInfo other) {
            Broken = other.Broken;
            LocalStorage = other.LocalStorage;
            LastTimeCollected = other.LastTimeCollected;
        }

        public int CalcHash() {
            var hash = Broken.GetHashCode();
            // Each step multiplies the running hash by 397 before XOR-ing in the next field. A
            // null LocalStorage adds 0, and an empty LastTimeCollected also hashes to 0.
            hash = (hash * 397) ^ (LocalStorage == null ? 0 : LocalStorage.GetHashCode());
            hash = (hash * 397) ^ (LastTimeCollected.GetHashCode());
            return hash;
        }
    }

}
