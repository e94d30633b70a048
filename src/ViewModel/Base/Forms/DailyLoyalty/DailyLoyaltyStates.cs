namespace Assets.ViewModel.Base.Forms.DailyLoyalty
{
    /// <summary>
    /// Whether a login-reward day has been reached.
    /// </summary>
    public enum DayStateEnum
    {
        Closed,
        Open
    }

    /// <summary>
    /// The prize of a login-reward day: nothing to claim yet, claimed, or waiting to be claimed.
    /// </summary>
    public enum DayPrizeStateEnum
    {
        Idle,
        Collected,
        NotCollected
    }
}
