namespace Assets.Model.Base.Gameplay.Alliances.Data
{
    public enum AllianceMissionState
    {
        /// <summary>
        /// Text of actual mission
        /// </summary>
        InProgress = 5,

        /// <summary>
        /// Text of completed mission
        /// </summary>
        Completing = 8,

        /// <summary>
        /// completed, but Outro not yet shown
        /// </summary>
        Completed = 9,

        /// <summary>
        /// User saw completed screen, nothing to show
        /// </summary>
        OutroShown = 10
    }
}
