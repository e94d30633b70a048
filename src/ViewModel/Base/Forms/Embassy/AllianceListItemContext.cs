/*
 * One row of an alliance list, either a plain alliance entry or an invitation. `Set` binds the
 * alliance note and emblem. `SetIvitation` also records the invitation, its row index, the
 * inviter's name and whether accepting is allowed. Removing is delegated to the owner's callback
 * with the row index. Accepting sends `AcceptAllianceInvitationCmd` and blocks repeat clicks, or
 * shows an alert when accepting is not allowed. Clicking the row opens the embassy for the user's
 * own alliance, or the description form for another alliance.
 */
using System;

using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.AllianceDescription;
using Assets.ViewModel.Base.Forms.Embassy.Emblem;
using Assets.ViewModel.Base.Popups;


namespace Assets.ViewModel.Base.Forms.Embassy
{
    public class AllianceListItemContext : SimpleContext
    {
        public readonly AllianceNoteContext AllianceNote = new AllianceNoteContext();
        public readonly AllianceEmblemContext EmblemContext = new AllianceEmblemContext();
        public readonly IntProperty ItemIndex = new IntProperty();
        public readonly Property<UserAllianceInvitation> Invitation = new Property<UserAllianceInvitation>();
        public readonly StringProperty InviterName = new StringProperty();
        public readonly StringProperty HeaderText = new StringProperty();
        public readonly BoolProperty ShowHeader = new BoolProperty();
        public readonly BoolProperty IsInvitation = new BoolProperty();
        /// <summary>
        /// Gates `OnAcceptInvite`. It defaults to false for rows filled by plain `Set`. It is false
        /// while an accept command runs, is restored only on error, and stays false after success.
        /// </summary>
        private bool _canAccept;
        /// <summary>
        /// Set by the list owner; receives the row index and invitation so the owner can drop the
        /// row.
        /// </summary>
        public Action<int, UserAllianceInvitation> OnRemoveInvitationClick;

        public AllianceListItemContext()
        {
        }


        /// <summary>
        /// Set by `Set`; used when accepting and when the row is clicked.
        /// </summary>
        public long AllianceId { get; protected set; }


        public void Set(UserReadContext user, long allianceId)
        {
            AllianceId = allianceId;
            AllianceNote.Set(user, allianceId, true);
            AllianceNote allianceNote = AppModel.AllianceNotes[allianceId];
            // Without a cached note the emblem is not updated, though the note context above was
            // already set.
            if (allianceNote == null) {
                return;
            }
            // Logo and id come from the note context, the name from the cached note.
            EmblemContext.Set(AllianceNote.Logo, AllianceNote.AllianceId, allianceNote.Name);
        }


        public void SetIvitation(UserReadContext user,
                                 UserAllianceInvitation invitation,
                                 int index,
                                 bool canAcceptInvate = true)
        {
            // Null input leaves the row unchanged.
            if (user == null || invitation == null) {
                return;
            }
            _canAccept = canAcceptInvate;
            Set(user, invitation.AllianceId);
            IsInvitation.Set(true);
            ItemIndex.Set(index);
            Invitation.Set(invitation);
            UserNote inviter = AppModel.UserNotes[invitation.InviterUserId];
            // The inviter's name is set only when their note is cached; otherwise it keeps its
            // earlier value.
            if (inviter != null) {
                InviterName.Set(inviter.SectorName);
            }
        }


        public void SetHeader(string header)
        {
            ShowHeader.Set(true);
            HeaderText.Set(header);
        }


        public void OnRemoveInvite()
        {
            // Does nothing when no handler is attached.
            OnRemoveInvitationClick?.Invoke(ItemIndex.Value, Invitation.Value);
        }


        public void OnAcceptInvite()
        {
            if (_canAccept) {
                var cmd = new AcceptAllianceInvitationCmd(AllianceId);
                // Clearing the flag on start stops a second command from being sent by repeated
                // clicks; an error re-enables accepting.
                cmd.IfStarting(acceptCmd => _canAccept = false).IfError(acceptCmd => _canAccept = true).Execute();
            }
            else {
                // Also reached by clicks during a running accept or after a successful one, since
                // the flag is false then.
                AppViewModel.Popups.Open(PopupType.AlertPopup,
                                         new AlertPopupContext.State {
                                                                         Buttons =
                                                                             DialogResult.Ok,
                                                                         IsCancellable =
                                                                             true,
                                                                         Message =
                                                                             Localizer.Instance
                                                                             .Localize(
                                                                                       "forms-embassy-alliance-joinNewAllianceOfOld")
                                                                     });
            }
        }


        public void LockActionButton(AllianceNoteContext.ButtonType buttonType)
        {
            // Other button types are ignored.
            switch (buttonType) {
                case AllianceNoteContext.ButtonType.JoinAcademy:
                    AllianceNote.LockJoinAllianceButton();
                    break;
                case AllianceNoteContext.ButtonType.SendRequest:
                    AllianceNote.LockSendRequestButton();
                    break;
            }
        }


        public virtual void OnClick()
        {
            bool isAllianceMember;
            // The read context is disposed before any form opens.
            using (UserReadContext user = AppModel.ReadUser()) {
                isAllianceMember = IsAllianceMember(user);
            }

            if (isAllianceMember) {
                AppViewModel.Forms.Open(FormType.EmbassyForm,
                                        new EmbassyContext.State {
                                                                     TabToOpen = EmbassyContext.Tab.AllianceInfo
                                                                 });
            }
            else {
                AppViewModel.Forms.Open(FormType.AllianceDescriptionForm,
                                        new AllianceDescriptionContex.State {
                                                                                AllianceId = AllianceId
                                                                            });
            }
        }


        private bool IsAllianceMember(UserReadContext user)
        {
            return user.Alliance.HasAlliance && user.Alliance.Id == AllianceId;
        }
    }
}
