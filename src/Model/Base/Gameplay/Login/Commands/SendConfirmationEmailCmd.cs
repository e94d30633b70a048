/*
 * Auth-server command with no input or output that triggers a confirmation email.
 */
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Login.Commands
{
    public class SendConfirmationEmailCmd : BaseAuthExtCmd<Void,Void>
    {
        public SendConfirmationEmailCmd() : base("SendConfirmationEmailExt", true)
        {
        }
    }
}
