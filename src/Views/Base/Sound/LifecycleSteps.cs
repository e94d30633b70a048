namespace Assets.Views.Base.Sound
{
    /// <summary>
    /// Lifecycle step on which a sound or music starts (stored as int in PlayOn); None plays on no step.
    /// </summary>
    public enum LifecycleSteps
    {
        None,
        Awake,
        Start,
        OnEnable
    }
}
