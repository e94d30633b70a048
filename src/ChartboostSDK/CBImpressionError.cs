/*
 * Lists reasons an ad impression can fail, as numeric codes.
 */
namespace ChartboostSDK
{
    public enum CBImpressionError
    {
        Internal,
        InternetUnavailable,
        TooManyConnections,
        WrongOrientation,
        FirstSessionInterstitialsDisabled,
        NetworkFailure,
        NoAdFound,

        /// <summary>
        /// The explicit 8 skips 7, so the next two members are 9 and 10.
        /// </summary>
        ImpressionAlreadyVisible = 8,
        NoHostActivity,
        UserCancellation
    }
}
