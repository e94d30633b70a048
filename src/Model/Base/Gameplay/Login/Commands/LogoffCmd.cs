/*
 * Sends Logoff with no input or output, and error popups are allowed.
 */
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Login.Commands
{
    public class LogoffCmd : BaseAuthExtCmd<Void, Void>
    {
        public LogoffCmd()
            : base("Logoff", true)
        {
        }
    }
}
