/*
 * Backs one row of the friends list on the virality screens, showing a game player linked to a
 * social network or an invitation, plus the actions available for that player. Set fills the row's
 * properties from a Parameters value and the current user's alliance state, and calls SetUserNote
 * to resolve the player's note and display name. The On* handlers are bound to the row's buttons
 * and act on the resolved UserNote, opening mail, troop sending or resource sending, or running an
 * alliance invite command. NetworkId must be set before SetUserNote runs, because the name lookup
 * reads it.
 */
namespace Assets.ViewModel.Base.Forms.Virality
{
    using System;
    using System.Linq;
    using Assets.Model.Base;
    using Assets.Model.Base.Common.Localization;
    using Assets.Model.Base.Common.SocialInteraction;
    using Assets.Model.Base.Common.SocialInteraction.Facebook;
    using Assets.Model.Base.Common.SocialInteraction.Viber;
    using Assets.Model.Base.Gameplay;
    using Assets.Model.Base.Gameplay.Alliances;
    using Assets.Model.Base.Gameplay.Alliances.Commands;
    using Assets.Model.Base.Gameplay.Alliances.Data;
    using Assets.Model.Base.Gameplay.Invitation;
    using Assets.Model.Base.Gameplay.Static;
    using Assets.Model.Base.Gameplay.Troops;
    using Assets.Model.Base.Gameplay.Users.Notes;
    using Assets.Model.Base.Gameplay.Units;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Common.Navigation;
    using Assets.ViewModel.Base.Controls;
    using Assets.ViewModel.Base.Forms.MailDialog;
    using Assets.ViewModel.Base.Forms.SendResources;
    using Assets.ViewModel.Base.Forms.TroopsSending;
    using Assets.ViewModel.Base.Popups;

    public class InvitedFriendItemContext : SimpleContext, ISettableContext2<InvitedFriendItemContext.Parameters>
    {
        public readonly UserNoteContext UserNote = new UserNoteContext();
        public readonly BoolProperty IsFirstelementInScope = new BoolProperty();
        public readonly BoolProperty IsMenuOpened = new BoolProperty();
        public readonly BoolProperty IsShowMenu = new BoolProperty();
        public readonly BoolProperty ShowInvitationButton = new BoolProperty();
        public readonly BoolProperty ShowSendResourcesButton = new BoolProperty();
        public readonly IntProperty NetworkId = new IntProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty GroupItemTitle = new StringProperty();
        public readonly StringProperty WhenInvited = new StringProperty();

        public InvitedFriendItemContext()
        {
        }

        /// <summary>
        /// Fills the row from value; the user context supplies alliance rank, membership and
        /// pending invitations for the button flags.
        /// </summary>
        public void Set(UserReadContext user, Parameters value)
        {
            this.IsFirstelementInScope.Set(value.IsFirst);
            // Set before SetUserNote below, whose switch reads NetworkId.Value to choose the
            // Facebook or Viber name source.
            this.NetworkId.Set((int)value.NetworkId);
            // Only the first row of a group carries a group title; the view uses
            // IsFirstelementInScope to decide where a header goes.
            if (value.IsFirst)
            {
                // Accepted invitations get the invited-friends title. Otherwise the localized
                // reached-level template is formatted with the literal 15.
                this.GroupItemTitle.Set(!value.InvitationAccepted ? string.Format(Localizer.Instance.Localize("forms-viralityForm-friendsReachedTargetLevelTitle"), 15) : Localizer.Instance.Localize("forms-viralityForm-invitedFriends"));
            }

            this.SetUserNote(value.UserId, value.Note);

            // With no alliance, neither button flag is written here, so both keep whatever value
            // they already had.
            if (user.Alliance.HasAlliance)
            {
                // A null alliance-specific level falls back to the static minimum member level.
                int requiredMemberLevel = user.Alliance.Membership.RequiredMemberLevel ?? StaticData.Current.AllianceData.MinimumMemberLevel;
                // Shown only to a Leader or Deputy, only when the player's note level meets the
                // required level, and only when no pending alliance invitation already names this
                // player.
                this.ShowInvitationButton.Set(user.Alliance.HasAlliance && user.Alliance.UserRankId.HasValue && (user.Alliance.UserRankId.Value == AllianceMemberRankId.Leader || user.Alliance.UserRankId.Value == AllianceMemberRankId.Deputy) && this.UserNote.OldNote.Level >= requiredMemberLevel && user.Alliance.Membership.Invitations.All(i => i.UserId != this.UserNote.UserId));
                // Sending resources is offered only when the player's note records the same
                // alliance id as the current user.
                this.ShowSendResourcesButton.Set(user.Alliance.HasAlliance && this.UserNote.OldNote.AllianceId.HasValue && user.Alliance.Id == this.UserNote.OldNote.AllianceId.Value);
            }

            if (value.InvitedDate.HasValue)
            {
                // With no date, WhenInvited is not cleared and keeps its earlier text.
                this.WhenInvited.Set(Localizer.GetLocalDateString(value.InvitedDate.Value));
            }
        }

        /// <summary>
        /// Either a ready note or a user id may be given; the explicit note wins.
        /// </summary>
        protected void SetUserNote(long? userId, UserNote userNote = null)
        {
            if (userNote == null && userId.HasValue)
            {
                // The invited-friends path passes only a user id, so the note is looked up from
                // the model's cache.
                userNote = AppModel.UserNotes[userId.Value];
            }

            if (userNote != null)
            {
                // Unknown is treated as Facebook. Any other network id leaves Name as it was. A
                // missing social note yields an empty name, and a found one is shown in
                // parentheses, for example "(Name)".
                switch ((SocialInvitationNetworkId)this.NetworkId.Value)
                {
                    case SocialInvitationNetworkId.Unknown:
                    case SocialInvitationNetworkId.Facebook:
                        FacebookNote fn = AppModel.Social.Facebook.Notes.GetBySocialId(userNote.SocialId);
                        this.Name.Set(fn == null ? string.Empty : string.Format("({0})", fn.Name));
                        break;
                    case SocialInvitationNetworkId.Viber:
                        ViberNote vn = AppModel.Social.Viber.Notes.GetBySocialId(userNote.SocialId);
                        this.Name.Set(vn == null ? string.Empty : string.Format("({0})", vn.Name));
                        break;
                }
            }
            else
            {
                this.Name.Set(string.Empty);
            }

            // Called even when userNote is null, so the child context is updated for a player with
            // no note as well.
            this.UserNote.Set(userNote);
        }

        public void OnSendMessage()
        {
            AppViewModel.Forms.Open(FormType.MailDialogForm, new MailDialogContext.State { UserId = this.UserNote.UserId });
        }

        public void OnToggleMenu()
        {
            this.IsMenuOpened.Set(!this.IsMenuOpened);
        }

        public void OnInviteToAlliance()
        {
            // After the invite command finishes, the button is hidden so the same player is not
            // offered again.
            new AllianceInviteUserCmd(this.UserNote.UserId).IfFinished(cmd => this.ShowInvitationButton.Set(false)).Execute();
        }

        public void OnSendUnits()
        {
            if (this.UserNote == null)
            {
                return;
            }

            // Re-reads the current note by id so the map position check uses the cached model
            // state rather than the row's copy.
            UserNote note = AppModel.UserNotes[this.UserNote.UserId];
            if (note == null || note.MapPos == null)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-messageBox-playerIsNotOnMap"), DialogResult.Ok, true);
                return;
            }

            // Opens troop sending as reinforcement to this player, with every troop kind the
            // current user owns listed.
            AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
                {
                    FilterSettings = new TroopsFilterHelper.FilterSettings
                        {
                            TargetId = this.UserNote.UserId,
                            MapObjTypeId = MapObjectTypeId.UserOrLocation,
                            OwnerId = AppModel.UserId
                        },
                    Filter = new TroopsFilterHelper.Filter
                        {
                            CategoryFilter = TroopsFilterCategories.ThisUserAll,
                            KindIdfilter = Model.Base.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.All
                        },
                    OrderId = TroopsOrderId.Reinforcement
                });
        }

        public void OnSendResources()
        {
            // Any eligibility checks before the form opens are left to SendResourcesContext.
            SendResourcesContext.CheckAndOpenSendResources(this.UserNote.UserId);
        }

        /// <summary>
        /// The social-friend tabs fill Note and NetworkId, while the invited-friends tab fills
        /// UserId, date and group flags.
        /// </summary>
        public class Parameters
        {
            public long? UserId;
            public UserNote Note;
            public DateTime? InvitedDate;
            public bool IsFirst;
            public bool InvitationAccepted;
            public SocialInvitationNetworkId NetworkId;
        }
    }
}
