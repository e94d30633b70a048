namespace Assets.Model.Base.Gameplay.Users
{
    /// <summary>
    /// Disabled is 0, so a default worker is not Ready.
    /// </summary>
    public enum WorkerState
    {
        Disabled = 0,
        Ready = 1,
        Busy = 2,
        Locked = 3,
        /// <summary>
        /// A free worker is a Ready one: owned and building nothing.
        /// </summary>
        Free = Ready
    }
}
