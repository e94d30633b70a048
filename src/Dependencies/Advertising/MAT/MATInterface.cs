namespace Assets.Dependencies.Advertising.MAT
{
    /// <summary>
    /// MAT banner position
    /// </summary>
    public enum MATBannerPosition
    {
        /// <summary>
        /// Selects where the ad banner is placed on screen.
        /// </summary>
        BOTTOM_CENTER,
        TOP_CENTER
    }

    /// <summary>
    /// User gender that will be provided
    /// to ad provider during ad request
    /// </summary>
    public enum MATAdGender
    {
        /// <summary>
        /// UNKNOWN is the first member, so it is the default value.
        /// </summary>
        UNKNOWN,
        MALE,
        FEMALE
    }
}
