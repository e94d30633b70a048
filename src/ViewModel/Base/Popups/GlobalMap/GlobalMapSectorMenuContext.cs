/*
 * Drives the global-map popup for a user's sector. Refresh copies the note into User when it
 * changed, then derives the button states: notes icon or add-note button, robbery counter, whether
 * an attack is allowed (never against the user's own alliance), whether resources can be sent, and
 * a Reasons value. That Reasons value decides whether the invite button is enabled and which alert
 * OnInviteUserClick shows. While the robbery counter is zero, RefreshOnNormalized replaces the
 * counter text with the time left until the next robbery. Click handlers close the popup, then
 * open a form or popup, or send an alliance invite command.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.MailDialog;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Base.Forms.UserInfo;


namespace Assets.ViewModel.Base.Popups.GlobalMap
{
    public class GlobalMapSectorMenuContext : GlobalMapMenuContext<UserNote>
    {
        /// <summary>
        /// All properties are created before the emblem subscription; opening alliance info from
        /// the avatar's emblem closes this popup.
        /// </summary>
        public GlobalMapSectorMenuContext()
        {
            User = new UserNoteContext();
            NotesTypeId = new IntProperty();
            RobberiesAvailable = new StringProperty();
            IviteToAlliance = new BoolProperty();
            EnableInvitationButton = new BoolProperty();
            Sendresources = new BoolProperty();
            ShowNotes = new BoolProperty();
            ShowCurrentNotesIcon = new BoolProperty();
            CanAttackUser = new BoolProperty();
            ShowReconButtonGlow = new BoolProperty();
            User.AvatarContext.AllianceEmblem.AllianceInfoOpening += ClosePopup;
        }

        public readonly UserNoteContext User;
        public readonly IntProperty NotesTypeId;
        public readonly StringProperty RobberiesAvailable;
        public readonly BoolProperty IviteToAlliance;
        public readonly BoolProperty EnableInvitationButton;
        public readonly BoolProperty Sendresources;
        public readonly BoolProperty ShowNotes;
        public readonly BoolProperty ShowCurrentNotesIcon;
        public readonly BoolProperty CanAttackUser;
        public readonly BoolProperty ShowReconButtonGlow;
       


        protected override bool NullableState
        {
            get { return false; }
        }

        /// <summary>
        /// False when there is no note, so ShowNotes is not suppressed by this check alone.
        /// </summary>
        private bool IsMe
        {
            get
            {
                return Note != null && Note.Id == AppModel.UserId;
            }
        }

        /// <summary>
        /// Cached by Refresh and read by RefreshOnNormalized to decide whether to show a countdown
        /// instead of the count.
        /// </summary>
        private int _robberiesAvailable;
        /// <summary>
        /// Set on every Refresh and read by OnInviteUserClick to choose between sending the invite
        /// and showing an explanation.
        /// </summary>
        private Reasons _reason;

        protected override void Subscribe(UserReadContext user)
        {
            // Enables the normalized-time refreshes through which RefreshOnNormalized keeps the
            // countdown current.
            Subscriber.EnableOnNormalized(user);            
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // The countdown is shown only when no robberies remain; otherwise the count written by
            // Refresh stays.
            if (_robberiesAvailable == 0)
            {
                if (user.Units.NextAvailableRobberyDate != null)
                {
                    // The offset is measured from the normalized time. For example, a next date 90
                    // seconds ahead gives a span of 1:30, formatted in short mode. Seconds is the
                    // span's seconds component, not its total.
                    var timeOffset = user.Units.NextAvailableRobberyDate - user.Normalization.Time;
                    var robberyTime = TimeSpan.FromMilliseconds(timeOffset.Value.TotalMilliseconds);
                    if (robberyTime.Seconds >= 0)
                        RobberiesAvailable.Set(FormatHelper.GetDateTimeString(robberyTime,
                                                                              DateFormatModes.Short, true,
                                                                              false, false, false));
                }
            }
        }

        protected override void Refresh(UserReadContext user)
        {
            if (NoteChanged)
                User.Set(Note);

            // Null when this user is not among the current user's favorites.
            var value = user.KnownUsers.GetFavoriteUser(User.UserId);
            
            // The add-note button is offered only for another, non-zero user without a favorite
            // entry; SetNoteButton below may override it.
            ShowNotes.Set(!IsMe && User.UserId != 0 && value == null);
            _robberiesAvailable = user.Units.RobberyCounter;
            // Writing the count here overwrites any countdown text left by RefreshOnNormalized.
            RobberiesAvailable.Set(_robberiesAvailable);
            if (value != null)
                SetNoteButton(value.TypeId);
            else
                ShowCurrentNotesIcon.Set(false);

            // A sector belongs to an ally when its alliance id equals the current user's alliance
            // id; attacking it is disabled even if Units.CanAttack allows it.
            var isAllySector = Note.AllianceId != null && user.Alliance.HasAlliance && (user.Alliance.Id == Note.AllianceId.Value);
            CanAttackUser.Set(user.Units.CanAttack(Note) && !isAllySector);

            if (user.Alliance.HasAlliance)
            {
                // Without a required member level the minimum defaults to 5.
                var minLavel = user.Alliance.Membership.RequiredMemberLevel == null
                                   ? 5
                                   : user.Alliance.Membership.RequiredMemberLevel.Value;

                // The first matching check wins: existing invitation, then a rank other than
                // Leader or Deputy, then a level below the minimum, then a full alliance. For
                // example, a leader inviting a level-3 user with no required level gets
                // UsersLavelIsntSuitable.
                if (user.Alliance.Membership.Invitations.Any(
                    i => i.UserId == Note.Id))
                    _reason = Reasons.UserHasInvitation;
                else if (user.Alliance.UserRankId == null ||
                         (user.Alliance.UserRankId != AllianceMemberRankId.Leader &&
                          user.Alliance.UserRankId != AllianceMemberRankId.Deputy))
                    _reason = Reasons.CantInvite;
                else if (Note.Level < minLavel)
                    _reason = Reasons.UsersLavelIsntSuitable;
                else if (user.Alliance.Membership.MembersLimit ==
                         user.Alliance.Membership.Members.Count())
                    _reason = Reasons.AllianceIsFull;
                else _reason = Reasons.None;

                EnableInvitationButton.Set(_reason == Reasons.None);
                Sendresources.Set(isAllySector);
            }
            else
            {
                // Without an alliance, EnableInvitationButton and Sendresources keep whatever
                // earlier refreshes set.
                _reason = Reasons.NotInAlliance;
            }

            // The invite button and the send-resources button are never shown together.
            IviteToAlliance.Set(!Sendresources.Value);
            ShowReconButtonGlow.Set(QuestsUtils.LastInitedQuestPrototype == 200158);
            base.Refresh(user);
        }

        /// <summary>
        /// CheckAndWarnNewbie gets the sector owner's note and the order, plus a callback that
        /// builds the state and opens the form only when it runs.
        /// </summary>
        private void OpenTroopsSending(TroopsOrderId orderId)
        {
            ClosePopup();
            TroopsSendingHelper.CheckAndWarnNewbie(AppModel.UserNotes[User.UserId], orderId,
                                                     () => AppViewModel.Forms.Open(FormType.TroopsSendingForm, GetState(orderId)));
        }

        /// <summary>
        /// Unlike the raid-location popup, the filter settings target only a user id and set no map
        /// object type.
        /// </summary>
        private TroopsSendingContext.State GetState(TroopsOrderId orderId)
        {
            return new TroopsSendingContext.State
            {                                
                FilterSettings = new TroopsFilterHelper.FilterSettings
                {                    
                    OwnerId = AppModel.UserId,                    
                    TargetId = User.UserId
                },
                Filter = new TroopsFilterHelper.Filter
                {
                    CategoryFilter = TroopsFilterCategories.ThisUserAll,
                    KindIdfilter = TroopsKindId.All
                },
                OrderId = orderId,
                SelectedSectorTroopsPayload = null,
                SelectedBunkerTroops = null,
                FromGlobalMap = true
            };
        }

        /// <summary>
        /// Used by Refresh and as the notes popup's save callback. An icon index of -1 hides the
        /// note icon and shows the add-note button; any other index shows that icon in its place.
        /// </summary>
        protected void SetNoteButton(FavoriteUserTypeId typeId)
        {
            var index = AvatarHelper.GetFavoriteUserIconTypeId(typeId);
            ShowCurrentNotesIcon.Set(index != -1);

            if (ShowCurrentNotesIcon.Value)
            {
                ShowNotes.Set(false);
                NotesTypeId.Set(index);
            }
            else ShowNotes.Set(true);
        }

        /// <summary>
        /// Called back when the note is removed in the notes popup, switching back to the add-note
        /// button.
        /// </summary>
        protected void RemoveNote()
        {
            ShowCurrentNotesIcon.Set(false);
            ShowNotes.Set(true);
        }

        public void OnOpenDialogClick()
        {
            ClosePopup();
            AppViewModel.Forms.Open(FormType.MailDialogForm,
                       new MailDialogContext.State {UserId = User.UserId});
        }

        public void OnRobbery()
        {
            ClosePopup();
            // The state is built up front and passed with the owner's note to the helper, which
            // decides whether the robbery form opens.
            TroopsSendingHelper.CheckAndOpenRobbery(AppModel.UserNotes[User.UserId], GetState(TroopsOrderId.Robbery));
        }

        public void OnIntelligence()
        {
            ClosePopup();
            // Clearing the glow here matches ClosePopup, which resets the quest prototype that
            // Refresh checks for the glow.
            ShowReconButtonGlow.Set(false);
            OpenTroopsSending(TroopsOrderId.Intelligence);
        }

        public void OnReinforcement()
        {
            ClosePopup();
            OpenTroopsSending(TroopsOrderId.Reinforcement);
        }

        public void OnInviteUserClick()
        {
            // Relies on _reason from the last Refresh; only None sends the invite command.
            if (_reason != Reasons.None)
            {
                string messageKey;
                switch (_reason)
                {
                    case Reasons.AllianceIsFull:
                        messageKey = "popups-inviteUser-allianceFull";
                        break;
                    case Reasons.CantInvite:
                        messageKey = "popups-inviteUser-cantInvite";
                        break;
                    case Reasons.NotInAlliance:
                        messageKey = "popups-inviteUser-userWithoutAlliance";
                        break;
                    case Reasons.UserHasInvitation:
                        messageKey = "popups-inviteUser-hasInvite";
                        break;
                    case Reasons.UsersLavelIsntSuitable:
                        messageKey = "popups-inviteUser-lowLevel";
                        break;
                    default:
                        messageKey = string.Empty;
                        break;
                }

                var message = Localizer.Instance.Localize(messageKey);
                AppViewModel.Alerts.Open(PopupType.AlertPopup, new AlertPopupContext.State()
                {
                    Buttons = DialogResult.Ok,
                    IsCancellable = true,
                    Message = message,                    
                });                
            }
            else
            {
                // The callback registered with IfOk closes the popup and disables the invite
                // button so the same user is not invited twice from it.
                var command = new Model.Base.Gameplay.Alliances.Commands.AllianceInviteUserCmd(User.UserId);
                command.IfOk(cmd =>
                {
                    ClosePopup();
                    EnableInvitationButton.Set(false);                    
                }).Execute();
            }
        }

        public void OnEnterToSector()
        {
            ClosePopup();
            AppViewModel.Dialogs.OpenMessageBox("Переход в сектор игрока находится в разработке.", DialogResult.Ok);
        }

        public void OnOpnePersonalPage()
        {
            ClosePopup();
            using (var context = AppModel.ReadUser())
            {
                // The current user gets their own info form; anyone else gets the other-user form
                // with that user's id.
                if (context.Id == User.UserId)
                    AppViewModel.Forms.Open(FormType.CurrentUserInfoForm);
                else
                    AppViewModel.Forms.Open(FormType.AnotherUserInfoForm, new AnotherUserInfoContext.State { UserId = User.UserId });
            }

        }

        public void OnOpenNotes()
        {
            ClosePopup();

            // When the favorites limit blocks this user, a message box is shown and the notes
            // popup is never opened.
            using (var context = AppModel.ReadUser())
                if (!context.KnownUsers.CanAddFavoriteUser(User.UserId))
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-knownUsers-limitExceeded"),
                                             DialogResult.Ok);
                    ClosePopup();
                    return;
                }    
            

            // The callbacks keep this popup's note icon and add-note button in step with what is
            // saved or removed in the notes popup.
            AppViewModel.Popups.Open(PopupType.ContactsNotePopup, new ContactsNoteContext.State
            {
                OnNoteSaved = (value => SetNoteButton(value)),
                OnNoteRemoved = (RemoveNote),
                UserId = User.UserId,               
            });
        }

        public void SendResources()
        {

            var hasDevelopedTechnology = true;
            using (var context = AppModel.ReadUser())
                hasDevelopedTechnology = context.Technologies.HasActiveTechnology(1052, 1);

            // Without the technology, a yes/no box is shown and this popup stays open; Yes opens
            // the info form for that same technology.
            if (!hasDevelopedTechnology)
            {
                AppViewModel.Dialogs.OpenMessageBox(        
                    Localizer.Instance.Localize("popup-sendResources-notDevelopedTechnology"),
                    DialogResult.Yes | DialogResult.No, callback: result =>
    {
                        if (result == DialogResult.Yes)
                        AppViewModel.Forms.Open(FormType.TechInfoForm, new Assets.ViewModel.Base.Forms.TechInfo.TechInfoContext.State(1052));
                });
                return;
            }

            ClosePopup();
            AppViewModel.Forms.Open(FormType.SendResourcesForm,
                       new Assets.ViewModel.Base.Forms.SendResources.SendResourcesContext.State
                       {
                           TargetUserId = User.UserId,
                       });
        }

        public override void ClosePopup()
        {
            // Resetting the prototype turns off the recon-button glow on the next Refresh.
            QuestsUtils.LastInitedQuestPrototype = -1;
            Close(true);
        }

        /// <summary>
        /// Why the invite button is disabled; None means an invitation can be sent.
        /// </summary>
        public enum Reasons
        {
            UserHasInvitation,
            UsersLavelIsntSuitable,
            NotInAlliance,
            CantInvite,
            AllianceIsFull,
            None
        }
    }
}
