namespace Assets.Model.Base.Gameplay.Alliances.Data
{
    /// <summary>
    /// Client-side only
    /// </summary>
    public enum AllianceMemberStateId
    {
        /// <summary>
        /// Values 1 to 4 are shown in the UI. Values 10 and up are hidden states.
        /// </summary>
        None = 0, // default state;

        Attack = 1, // display attack state
        Defense = 2, // display defense state
        Resource = 3, // display resource delivery state
        Scientific = 4, // display scientific center state

        // hidden states
        GlobalAttack = 10,
        GlobalDefense = 11
    }
}
