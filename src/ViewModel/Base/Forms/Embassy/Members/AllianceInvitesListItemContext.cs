/*
 * Fills one row of the invitation list from an invitation and lets the user withdraw it. Set looks
 * up cached notes for the invited user and the inviter to show sector names and an avatar. It also
 * derives from the viewer's alliance rank whether they may manage invites. OnDecline runs a cancel
 * command that is guarded against repeated clicks, and raises OnChange on success so the owning
 * invite list refreshes.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;

using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Users.Notes;

using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Common.Events;

namespace Assets.ViewModel.Base.Forms.Embassy.Members
{
	public class AllianceInvitesListItemContext : SimpleContext
    {
        private AllianceInvitation _invite;
        private bool _isCancelling;

        public readonly StringProperty Name = new StringProperty();

        public readonly AvatarContext AvatarContext = new AvatarContext();

        public readonly StringProperty InvitedUserName = new StringProperty();

        public readonly StringProperty InviteDate = new StringProperty();

        public readonly BoolProperty HasPermissions = new BoolProperty();

		public EventNoExcept OnChange = new EventNoExcept();

		public AllianceInvitesListItemContext()
        {
		}

        public AllianceInvitesListItemContext Set(UserReadContext user, AllianceInvitation invite)
        {
            _invite = invite;
            UserNote targetNote = AppModel.UserNotes[invite.UserId];
            UserNote inviterNote = AppModel.UserNotes[invite.InviterUserId];

            // If no note is cached for the invited user, Name and the avatar keep whatever values
            // they already had.
            if (targetNote != null)
            {
                Name.Set(targetNote.SectorName);
                AvatarContext.Set(targetNote);
            }

            if (inviterNote != null)
            {
                InvitedUserName.Set(inviterNote.SectorName);
            }

            // With no rank, HasPermissions keeps its previous value; otherwise only Leader or
            // Deputy yield true.
            if (user.Alliance.UserRankId != null)
            {
                HasPermissions.Set(user.Alliance.UserRankId.Value == AllianceMemberRankId.Leader ||
                                   user.Alliance.UserRankId.Value == AllianceMemberRankId.Deputy);
            }
            return this;
        }

        public void OnDecline()
        {
            // Ignores clicks while a cancel for this row is running; the flag is raised when the
            // command starts and lowered in its finish callback.
            if (_isCancelling)
            {
                return;
            }

            new CancelAllianceInvitationCmd(_invite).IfStarting(cmd =>
            {
                _isCancelling = true;
            }).IfOk(cmd =>
            {
	            if (OnChange != null)
		        {
			        // The change is queued only on success, which marks the invite list dirty so
			        // it rebuilds from the updated invitations.
			        OnChange.Enqueue();
		        }
			}).IfFinished(cmd =>
            {
                _isCancelling = false;
            }).Execute();
		}
    }
}
