/*
 * Sale rules for a type, together with its per-level SaleableLevelInfo array.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info {

    public class SaleableTypeInfo : ILeveledTypeInfo<SaleableLevelInfo> {
        [JsonAttribute("ro")]
        public RequiredObject[] RequiredObjects;
        /// <summary>
        /// Starts at int.MaxValue instead of 0, so the limit is not zero unless something assigns
        /// it.
        /// </summary>
        [JsonAttribute("l")]
        public int Limit = int.MaxValue;
        [JsonAttribute("m")]
        public bool RequiresAllExistingMaxLevel;
        [JsonAttribute("lc")]
        public SaleableLevelInfo[] LevelInfos { get; set; }

        public int LevelsCount
        {
            // Counts a null LevelInfos as zero levels, while GetLevelInfo reads Length directly.
            get { return LevelInfos != null ? LevelInfos.Length : 0; }
        }
    }
}
