using System.Linq;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    /// <summary>
    /// Joins the alliance that sent the invitation. It is rejected on the client if the user is
    /// already in an alliance or holds no invitation from that alliance.
    /// </summary>
    public class AcceptAllianceInvitationCmd : UserEditCmd<long, Void>
    {
        public AcceptAllianceInvitationCmd(long allianceId)
        {
            EventCategory = EventCategory.Alliance;
            Init("Alliance.AcceptInvitation", allianceId);
        }

        protected override void Validate(UserReadContext user, long allianceId)
        {
            if(user.Alliance.UserAllianceId.HasValue)
                throw new ClientLogicException(ErrorCode.Alliance_UserAlreadyInAlliance, "User already in alliance");

            UserAllianceInvitation invitation = user.Alliance.UserAllianceInvitations.FirstOrDefault(i => i.AllianceId == allianceId);
            if(invitation == null)
                throw new ClientLogicException(ErrorCode.Alliance_InvitationNotFound, "Alliance invitation not found.");
        }

        /// <summary>
        /// The same notification and report run on both paths, so a full user refresh still gives
        /// the same feedback.
        /// </summary>
        protected override void  Edit(UserEditContext user, long input, Void output)
        {
            user.Notifications.AcceptAllianceInvitation();
            AppModel.Advertising.ReportJoinOrCreateAlliance();
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, long input, Void output)
        {
            user.Notifications.AcceptAllianceInvitation();
            AppModel.Advertising.ReportJoinOrCreateAlliance();
        }
    }
}
