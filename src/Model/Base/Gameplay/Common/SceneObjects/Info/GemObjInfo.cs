namespace Assets.Model.Base.Gameplay.Common.SceneObjects.Info {
    /// <summary>
    /// The gem slot an active gem sits in; -1 when it is in no slot.
    /// </summary>
    public class GemObjInfo : IUpdatable<GemObjInfo> {
        [JsonAttribute("s")]
        public int SlotId;

        public void Update(UserEditContext user, GemObjInfo other) {
            SlotId = other.SlotId;
        }

        public int CalcHash() {
            return SlotId;
        }
    }
}
