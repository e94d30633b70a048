


namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info

{
    /// <summary>
    /// Covariant in T, so an ILeveledTypeInfo of a derived class can be used where a base class is
    /// expected.
    /// </summary>
    public interface ILeveledTypeInfo<out T> where T : class

    {

        /// <summary>
        /// Serialized under the key "lc".
        /// </summary>
        [JsonAttribute("lc")]

        T[] LevelInfos { get; }

    }

}
