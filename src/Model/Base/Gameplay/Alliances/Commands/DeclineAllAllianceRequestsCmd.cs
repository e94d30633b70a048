/*
 * Declines every join request the alliance has received. After the server confirms, all received
 * requests are cleared from the local membership.
 */
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    public class DeclineAllAllianceRequestsCmd : AllianceCmd
    {
        public DeclineAllAllianceRequestsCmd()
        {
            Init("Alliance.DeclineAllRequests");
        }

        protected override void OnOkPartial()
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                user.Alliance.Membership.RemoveAllRequestReceived();
            }
        }
    }
}
