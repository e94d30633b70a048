namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info {
    /// <summary>
    /// A type whose per-level data is a 1-based array. Covariant in TLevelInfo, so an
    /// ILeveledTypeInfo of a derived class can be used where a base class is expected.
    /// </summary>
    public interface ILeveledTypeInfo<out TLevelInfo> where TLevelInfo : class {
        /// <summary>
        /// Serialized under the key "lc".
        /// </summary>
        [JsonAttribute("lc")]
        TLevelInfo[] LevelInfos { get; }
    }

    public static class LeveledTypeInfoExtensions {
        /// <summary>
        /// Returns null for levels outside 1 through Length. For example, level 3 reads index 2.
        /// </summary>
        public static T GetLevelInfo<T>(this ILeveledTypeInfo<T> info, int level) where T : class {
            if (level < 1 || level > info.LevelInfos.Length)
                return null;
            return info.LevelInfos[level - 1];
        }
    }
}
