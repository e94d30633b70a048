/*
 * Declines an invitation the user received from an alliance. PreEdit drops it locally before the
 * server replies, using the invitation's AllianceId. Undo re-adds the stored invitation.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    public class DeclineAllianceInvitationCmd : UserEditCmd<long, Void>
    {
        /// <summary>
        /// The whole invitation is held so that Undo can restore it unchanged.
        /// </summary>
        private readonly UserAllianceInvitation _invitation;

        public DeclineAllianceInvitationCmd(UserAllianceInvitation invitation)
        {
            EventCategory = EventCategory.Alliance;
            _invitation = invitation;
            Init("Alliance.DeclineInvitation", invitation.AllianceId);
        }

        protected override void PreEdit(UserEditContext user, long input)
        {
            user.Alliance.RemoveUserInvitation(_invitation.AllianceId);
        }

        protected override bool Undo(UserEditContext user, long input)
        {
            user.Alliance.AddUserInvitation(_invitation);

            return false;
        }
    }
}
