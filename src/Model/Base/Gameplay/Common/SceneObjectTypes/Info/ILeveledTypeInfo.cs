namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info {
    /// <summary>
    /// A type whose per-level data is a 1-based array.
    /// </summary>
    public interface ILeveledTypeInfo<TLevelInfo> where TLevelInfo : class {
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
