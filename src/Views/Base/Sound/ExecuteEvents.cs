namespace Assets.Views.Base.Sound
{
    /// <summary>
    /// Widget event that plays a sound (stored as int in PlaySound.Trigger).
    /// </summary>
    public enum ExecuteEvents
    {
        OnClick,
        OnPressDown,
        OnPressUp
    }
}
