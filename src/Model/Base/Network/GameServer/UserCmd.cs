using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Normalization;

namespace Assets.Model.Base.Network.GameServer
{
    /// <summary>
    /// User command with neither input nor output value.
    /// </summary>
    public class UserCmd : BaseUserCmd<Void, Void>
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
    }
}
