using System.Linq;

namespace Assets.Model.Base.Gameplay.Common.SceneObjects.Info {
    /// <summary>
    /// Counts of each part of a drawing the user holds; a part can be held several times.
    /// </summary>
    public class DrawingObjInfo : IUpdatable<DrawingObjInfo> {
        [JsonAttribute("p")]
        public int[] DrawingParts;

        /// <summary>
        /// Number of different parts held at least once.
        /// </summary>
        [JsonSkip]
        public int PartsCollected {
            get { return DrawingParts == null ? 0 : DrawingParts.Count(p => p > 0); }
        }

        /// <summary>
        /// Every part is held.
        /// </summary>
        [JsonSkip]
        public bool IsCollected {
            get { return DrawingParts != null && DrawingParts.Length > 0 && DrawingParts.All(p => p > 0); }
        }

        /// <summary>
        /// Uses one full set of parts.
        /// </summary>
        public void Utilize() {
            for (int i = 0; i < DrawingParts.Length; ++i)
                DrawingParts[i]--;
        }

        public void UndoUtilize() {
            for (int i = 0; i < DrawingParts.Length; ++i)
                DrawingParts[i]++;
        }

        public void Update(UserEditContext user, DrawingObjInfo other) {
            DrawingParts = other.DrawingParts == null ? null : (int[])other.DrawingParts.Clone();
        }

        public int CalcHash() {
            return UpdatableUtils.CalcHash(DrawingParts);
        }
    }
}
