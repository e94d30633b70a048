namespace Assets.Model.Base.Network.GameServer
{
    /// <summary>
    /// User command with no input that passes the response Value to the full or partial refresh
    /// hook.
    /// </summary>
    public class UserCmd<TOut> : BaseUserCmd<Void, TOut>
    {
        public UserCmd()
        {
        }

        protected UserRequest<Void> Init(string method)
        {
            var request = new UserRequest<Void>(method, null);
            Request = request;
            return request;
        }

        protected virtual void OnOkFull(TOut output)
        {
        }

        protected virtual void OnOkPartial(TOut output)
        {
        }

        protected sealed override void OnOkFull()
        {
            OnOkFull(Response.Value);
        }

        protected sealed override void OnOkPartial()
        {
            OnOkPartial(Response.Value);
        }
    }
}
