namespace Assets.Model.Base.Gameplay.Common.SceneObjects.Info {
    /// <summary>
    /// Where an object stands in the sector, and whether it is shown.
    /// </summary>
    public class GraphicsObjInfo : IUpdatable<GraphicsObjInfo> {
        [JsonAttribute("s")]
        public int SlotId;
        [JsonAttribute("h")]
        public bool IsHidden;

        public void Update(UserEditContext user, GraphicsObjInfo other) {
            SlotId = other.SlotId;
            IsHidden = other.IsHidden;
        }

        public int CalcHash() {
            return SlotId * 397 ^ IsHidden.GetHashCode();
        }
    }
}
