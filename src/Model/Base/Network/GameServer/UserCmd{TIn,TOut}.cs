namespace Assets.Model.Base.Network.GameServer
{
    /// <summary>
    /// User command with input whose response Value is passed to the full or partial refresh hook.
    /// </summary>
    public class UserCmd<TIn, TOut> : BaseUserCmd<TIn, TOut>
    {
        public UserCmd()
        {
        }

        protected UserRequest<TIn> Init(string method, TIn data)
        {
            var request = new UserRequest<TIn>(method, data);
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
