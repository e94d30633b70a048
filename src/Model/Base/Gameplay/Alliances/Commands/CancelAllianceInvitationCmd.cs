/*
 * Cancels an invitation that the alliance sent to a user, identifying it to the server by the
 * invitation's UserId. Only after the server confirms does OnOkPartial remove that invitation from
 * the local membership, inside an edit context.
 */
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    public class CancelAllianceInvitationCmd : AllianceCmd<long>
    {
        private readonly AllianceInvitation _invitation;

        public CancelAllianceInvitationCmd(AllianceInvitation invitation)
        {
            _invitation = invitation;
            Init("Alliance.CancelInvitation", invitation.UserId);
        }

        protected override void OnOkPartial()
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                user.Alliance.Membership.RemoveInvitation(_invitation);
            }
        }
    }
}
