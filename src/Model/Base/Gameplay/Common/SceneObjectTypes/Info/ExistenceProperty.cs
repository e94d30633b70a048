namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info
{
    /// <summary>
    /// Keys of an object's existence values beside its power ids; negative, so no power id
    /// collides with them.
    /// </summary>
    public enum ExistenceProperty
    {
        Upgraded = -1
    }
}
