namespace Assets.Model.Base.Common.Errors
{
    /// source of error that described by ErrorCode
    public enum ErrorSource
    {
        /// <summary>
        /// This names which flow produced an ErrorCode, so the same code can be handled per flow.
        /// </summary>
        Auth = 0,
        SignIn = 1,
        AutoRefresh = 2,
        GameCommand = 3,
    }
}
