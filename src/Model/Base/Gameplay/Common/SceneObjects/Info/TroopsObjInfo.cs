namespace Assets.Model.Base.Gameplay.Common.SceneObjects.Info {
    /// <summary>
    /// How many troops of the object's type are meant, e.g. in a purchase.
    /// </summary>
    public class TroopsObjInfo : IUpdatable<TroopsObjInfo> {
        [JsonAttribute("c")]
        public int Count;

        public void Update(UserEditContext user, TroopsObjInfo other) {
            Count = other.Count;
        }

        public int CalcHash() {
            return Count;
        }
    }
}
