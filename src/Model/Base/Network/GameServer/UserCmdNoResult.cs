namespace Assets.Model.Base.Network.GameServer
{
    /// <summary>
    /// User command that sends input but expects no output value.
    /// </summary>
    public class UserCmdNoResult<TIn> : BaseUserCmd<TIn, Void>
    {
        public UserCmdNoResult()
        {
        }

        protected UserRequest<TIn> Init(string method, TIn data)
        {
            var request = new UserRequest<TIn>(method, data);
            Request = request;
            return request;
        }
    }
}
