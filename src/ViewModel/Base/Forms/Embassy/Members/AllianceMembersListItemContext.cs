/*
 * Builds the bindable row for one alliance member. Set fills the row from the member record, the
 * user note looked up by the member's user id, and the viewing user's own alliance data. The row
 * then exposes flags that decide what the view shows: whether this is you, whether you may
 * administer the member, whether the menu appears, and a "last connected" text with a colour. The
 * On… handlers run alliance commands or open forms and popups for that member, and most of them
 * close the menu first. Removal and rank changes raise OnChange so that a listener can react.
 */
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Base.Forms.Embassy.Members;
using Assets.ViewModel.Base.Forms.MailDialog;
using Assets.ViewModel.Base.Forms.SendResources;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.Embassy.Members
{
    public class AllianceMembersListItemContext : SimpleContext,
                                                  ISettableContext2<AllianceMembersListItemContext.Params>
    {
        #region Colors

        /// <summary>
        /// Each value's integer is what ColorIndex carries: Green 0, Yellow 1, Red 2.
        /// </summary>
        public enum Colors
        {
            Green,
            Yellow,
            Red,
        }

        #endregion
        #region TimesRank

        /// <summary>
        /// Thresholds in minutes since the last visit: 1, 60, 1440 (one day) and 4320 (three days).
        /// </summary>
        public enum TimesRank
        {
            AgoMoreOneMinute = 1,
            AgoMoreOneHour = 60,
            AgoMoreOneDay = 1 * 24 * 60,
            AgoMoreThreeDays = 3 * 24 * 60
        }

        #endregion
        #region UserNote

        private UserNote _userNote;

        #endregion
        #region AllianceId

        private long _allianceId;

        #endregion

        public readonly UserNoteContext User = new UserNoteContext();

        #region Properties

        /// <summary>
        /// Stays unchanged when Set takes its early return, so it can still hold the previously
        /// shown member.
        /// </summary>
        public AllianceMember Member
        {
            get;
            private set;
        }

        #endregion

        #region Level

        private int _level;

        public int Level
        {
            get { return _level; }
        }

        #endregion
        #region Rank

        public AllianceMemberRankId Rank
        {
            // With no member this falls back to Trainee, so OnRemoveYourself then picks the
            // non-leader confirmation text.
            get { return Member == null ? AllianceMemberRankId.Trainee : Member.RankId; }
        }

        #endregion

        public readonly StringProperty WereConnected = new StringProperty();
        public readonly IntProperty ColorIndex = new IntProperty();
        public readonly BoolProperty IsYou = new BoolProperty();
        public readonly BoolProperty IsObserverMember = new BoolProperty();
        public readonly BoolProperty IsAdmin = new BoolProperty();
        public readonly BoolProperty IsMenuOpened = new BoolProperty();
        public readonly StringProperty RankImage = new StringProperty();
        public readonly BoolProperty IsDeleting = new BoolProperty();
        public readonly BoolProperty IsObserverAdmin = new BoolProperty();
        public readonly BoolProperty IsShowMenu = new BoolProperty();
        public readonly BoolProperty IsShowSetRank = new BoolProperty();
        public readonly BoolProperty UserNotFound = new BoolProperty();
        public readonly BoolProperty CanBeShown = new BoolProperty();

        /// <summary>
        /// Raised after a successful removal and after the rank popup closes, so that whoever
        /// subscribed can reload the list.
        /// </summary>
        public EventNoExcept OnChange = new EventNoExcept();

        #region Constructor

        public AllianceMembersListItemContext() { }

        #endregion

        #region Implementation of ISettableContext2<AllianceMembersListItemContext.Params>

        /// <summary>
        /// Only Member and AllianceId are used here; the two permission flags in Params are ignored
        /// at this level.
        /// </summary>
        public virtual void Set(UserReadContext user, Params data)
        {
            Set(user, data.Member, data.AllianceId);
        }

        #endregion

        #region Set

        public AllianceMembersListItemContext Set(UserReadContext user, AllianceMember member, long allianceId)
        {
            UserNote userNote;
            // The note lookup is done in the condition. When the model is inactive, the member is
            // null or no note exists, the row is reset to a "user not found" state with
            // IsObserverMember true and every other flag false. Member, the note, the level,
            // ColorIndex and RankImage keep their old values.
            if (!AppModel.IsActive || member == null || (userNote = AppModel.UserNotes[member.UserId]) == null)
            {
                User.Set(null);
                WereConnected.Set(string.Empty);
                IsYou.Set(false);
                IsObserverMember.Set(true);
                IsAdmin.Set(false);
                IsMenuOpened.Set(false);
                IsDeleting.Set(false);
                IsObserverAdmin.Set(false);
                IsShowMenu.Set(false);
                IsShowSetRank.Set(false);
                UserNotFound.Set(true);
                return this;
            }

            // These fields feed the later handlers, such as OnSendMessage, OnSetRank and
            // OnOpenRanksSetting, so they must be stored before any handler runs.
            Member = member;
            _allianceId = allianceId;
            _userNote = userNote;
            bool isMemberLeader = (member.RankId == AllianceMemberRankId.Leader);
            // Compares the viewing user's id with the member's id to find your own row.
            bool isYou = user.Id == member.UserId;

            UserNotFound.Set(false);
            User.Set(_userNote);
            _level = _userNote == null ? 0 : _userNote.Level;
            // Deleting is only true on your own row while your alliance has a deletion pending. It
            // then masks IsYou, IsAdmin, the menu and admin rights below.
            IsDeleting.Set(isYou && user.Alliance.HasAlliance && user.Alliance.DeletionInProgress);
            // The BoolProperty values are read as bools here. You count as an observer member when
            // your own alliance is being deleted or when this list belongs to your alliance.
            IsObserverMember.Set(IsDeleting || (user.Alliance.HasAlliance && allianceId == user.Alliance.Id));
            {
                // Last-visit text and colour are only computed for observer members. Others get an
                // empty string.
                if (IsObserverMember) WereConnected.Set(GetWereConnectedString(user, member));
                else WereConnected.Set(string.Empty);
            }

            // Admin rights need a list of your own alliance and no pending deletion. A Leader may
            // manage anyone, while a Deputy may manage only ranks below Deputy. For example, a
            // Deputy viewing a Trainee gets true, but a Deputy viewing another Deputy gets false.
            bool isObserverAdmin = !IsDeleting && user.Alliance.HasAlliance && allianceId == user.Alliance.Id &&
                                   (user.Alliance.UserRankId == AllianceMemberRankId.Leader ||
                                    (user.Alliance.UserRankId == AllianceMemberRankId.Deputy &&
                                     member.RankId != AllianceMemberRankId.Deputy &&
                                     member.RankId != AllianceMemberRankId.Leader));
            IsYou.Set(!IsDeleting && isYou);
            // Marks the member as the alliance Leader, except on your own row.
            IsAdmin.Set(!IsDeleting && isMemberLeader && !isYou);
            // Menu appears for other members of your own alliance when their map state is at most
            // ActiveMoving, or when you can administer them.
            IsShowMenu.Set(!IsDeleting && user.Alliance.HasAlliance && allianceId == user.Alliance.Id && !isYou &&
                           (_userNote.MapStateId <= MapStateId.ActiveMoving || isObserverAdmin));
            IsObserverAdmin.Set(isObserverAdmin);
            // The enum name, such as "Leader", is used directly as the image key.
            RankImage.Set(Member.RankId.ToString());

            return this;
        }

        #endregion

        #region GetWereConnectedString

        /// <summary>
        /// Returns the localized "last connected" text and sets ColorIndex as a side effect: Green
        /// under one day, Yellow from one day up to three days, Red from three days on.
        /// </summary>
        private string GetWereConnectedString(UserReadContext user, AllianceMember member)
        {
            // With no recorded visit the "lost" text is returned before ColorIndex is touched, so
            // the colour keeps its previous value.
            if (!member.LastVisitDate.HasValue)
            {
                return Localizer.Instance.Localize("forms-allianceMembers-lost");
            }
            // Elapsed time is measured against the user's normalized time, not the local clock.
            var timeSpan = user.Normalization.Time - member.LastVisitDate.Value;
            string localizePostfix;
            int time;
            // The colour is reset to Green first, so the minute and hour branches and the online
            // case all end up Green.
            ColorIndex.Set((int)Colors.Green);
            // Both bounds are strict. At exactly 1440 minutes the hour branch runs instead, and
            // 4320 minutes falls through to the Red branch.
            if (timeSpan.TotalMinutes > (int)TimesRank.AgoMoreOneDay &&
                timeSpan.TotalMinutes < (int)TimesRank.AgoMoreThreeDays)
            {
                ColorIndex.Set((int)Colors.Yellow);
                // Whole days are truncated, with a floor of 1. For example, 30 hours gives
                // TotalDays 1.25, which shows as 1 day in Yellow.
                time = timeSpan.TotalDays > 1 ? (int)timeSpan.TotalDays : 1;
                localizePostfix = Localizer.Instance.Localize("command_timeString_days");
            }
            else if (timeSpan.TotalMinutes >= (int)TimesRank.AgoMoreThreeDays) //Больше 3 дней
            {
                ColorIndex.Set((int)Colors.Red);
                time = timeSpan.TotalDays > 1 ? (int)timeSpan.TotalDays : 1;
                localizePostfix = Localizer.Instance.Localize("command_timeString_days");
            }
            else if (timeSpan.TotalMinutes >= (int)TimesRank.AgoMoreOneHour) //Больше часа
            {
                // This uses the hours component, not the total, with a floor of 1. For example, 90
                // minutes gives Hours 1, which shows as 1, and 5 h 40 min shows as 5.
                time = timeSpan.Hours > 1 ? (int)timeSpan.Hours : 1;
                localizePostfix = Localizer.Instance.Localize("command_timeString_hours");
            }
            else if (timeSpan.TotalMinutes >= (int)TimesRank.AgoMoreOneMinute)
            {
                // This uses the minutes component with a floor of 1. For example, 75 seconds gives
                // Minutes 1, which shows as 1.
                time = timeSpan.Minutes > 1 ? (int)timeSpan.Minutes : 1;
                localizePostfix = Localizer.Instance.Localize("command_timeString_minutes");
            }
            else
            {
                // Under one minute, including a negative span, the member is shown as online.
                return Localizer.Instance.Localize("forms-allianceMembers-online");
            }

            // The number and the localized unit are joined with no separator and then inserted
            // into the wrapper text.
            var stringTimeSpan = string.Format("{0}{1}", time, localizePostfix);
            return Localizer.Instance.Localize("forms-allianceMembers-wereConnected", stringTimeSpan);
        }

        #endregion

        #region CheckIfCanBeShownByWizard

        /// <summary>
        /// Stores the result in CanBeShown as well as returning it. Your own row is never shown.
        /// </summary>
        public bool CheckIfCanBeShownByWizard()
        {
            CanBeShown.Set(!IsYou);
            return CanBeShown;
        }

        #endregion

        #region OnSendMessage

        /// <summary>
        /// Opens the mail dialog addressed to the user id from the stored note.
        /// </summary>
        public void OnSendMessage()
        {
            IsMenuOpened.Set(false);
            AppViewModel.Forms.Open(FormType.MailDialogForm, new MailDialogContext.State {UserId = _userNote.Id});
        }

        #endregion

        #region OnMemberRemove

        /// <summary>
        /// Asks for confirmation first. Only a Yes answer sends the removal command, and OnChange
        /// fires only when that command succeeds.
        /// </summary>
        public void OnRemoveMember()
        {
            IsMenuOpened.Set(false);
            AppViewModel.Dialogs.OpenMessageBox(
                Localizer.Instance.Localize("popups-allianceMembers-removeMemberConfirm"),
                DialogResult.Yes | DialogResult.No, true,
                (result) =>
                {
                    if (result == DialogResult.Yes)
                    {
                        var cmd = new RemoveFromAllianceCmd(Member);
                        cmd.IfOk((c) =>
                        {
                            if (OnChange != null)
                                OnChange.Enqueue();
                        })
                           .Execute();
                    }
                });
        }

        #endregion

        #region OnRemoveYourself

        /// <summary>
        /// A Leader gets a different confirmation text from other ranks. After a Yes answer, the
        /// leave command uses the alliance id read from the current user, not this row's stored
        /// alliance id.
        /// </summary>
        public void OnRemoveYourself()
        {
            IsMenuOpened.Set(false);
            AppViewModel.Dialogs.OpenMessageBox(
                Localizer.Instance.Localize(Rank == AllianceMemberRankId.Leader
                                                ? "popups-allianceMembers-removeAllianceConfirm"
                                                : "popups-allianceMembers-removeYourselfConfirm"),
                DialogResult.Yes | DialogResult.No, true,
                (result) =>
                {
                    if (result != DialogResult.Yes)
                        return;

                    // The user context is disposed at the end of the block, after the command has
                    // been started.
                    using (var user = AppModel.ReadUserOrUseCurrent())
                    {
                        var cmd = new LeaveAllianceCmd(user.Alliance.Id);
                        cmd.Execute();
                    }
                });
        }

        #endregion

        #region OnRemove

        /// <summary>
        /// Sends your own row to the leave flow and any other row to the remove-member flow.
        /// Nothing happens when no note is stored.
        /// </summary>
        public void OnRemove()
        {
            IsMenuOpened.Set(false);
            if (_userNote == null)
                return;
            if (_userNote.Id == AppModel.UserId)
            {
                // Remove / leave alliance
                OnRemoveYourself();
            }
            else
            {
                // Remove member
                OnRemoveMember();
            }
        }

        #endregion

        #region SetRank

        /// <summary>
        /// Does nothing when the model is inactive or the row is your own. Otherwise it opens the
        /// rank popup with the member's current rank.
        /// </summary>
        public void OnSetRank()
        {
            IsMenuOpened.Set(false);
            if (!AppModel.IsActive) return;
            using (var user = AppModel.ReadUser())
            {
                if (_userNote.Id == user.Id)
                    return;
            }

            AppViewModel.Popups.Open(PopupType.ChangeRankPopup, new ChangeRankContext.State
                                                         {
                                                             OnClose = () =>
                                                                       {
                                                                           // Runs on every close of the popup, whether or not
                                                                           // the rank was changed.
                                                                           OnChange.Enqueue();
                                                                       },
                                                             Rank = Member.RankId,
                                                             UserId = _userNote.Id,
                                                         });
        }

        #endregion

        #region OnToggleMenu

        public void OnToggleMenu()
        {
            IsMenuOpened.Set(!IsMenuOpened);
        }

        #endregion

        #region OnRestoreAlliance

        /// <summary>
        /// Cancels the alliance deletion for the alliance recorded in the member's note, and only
        /// when that note has an alliance id.
        /// </summary>
        public void OnRestoreAlliance()
        {
            IsMenuOpened.Set(false);
            var allianceId = _userNote.AllianceId;
            if (allianceId != null)
            {
                new CancelDeleteAllianceCmd(_userNote.AllianceId.Value).Execute();
            }
        }

        #endregion

        #region OnOpenRanksSetting

        /// <summary>
        /// Opens the rank permissions form only when you belong to the alliance this row was built
        /// for.
        /// </summary>
        public void OnOpenRanksSetting()
        {
            if (!AppModel.IsActive) return;
            IsMenuOpened.Set(false);
            using (var user = AppModel.ReadUser())
            {
                if (!user.Alliance.HasAlliance || user.Alliance.Id != _allianceId) return;
            }
            AppViewModel.Forms.Open(FormType.RankPermissionsForm, null);
        }

        #endregion

        #region OnSendResources

        /// <summary>
        /// Delegates to SendResourcesContext with the member's user id.
        /// </summary>
        public void OnSendResources()
        {
            IsMenuOpened.Set(false);
            SendResourcesContext.CheckAndOpenSendResources(_userNote.Id);
        }

        #endregion

        #region OnSendUnits

        /// <summary>
        /// Opens troop sending preset as a reinforcement from the current user to this member, with
        /// all troop kinds listed.
        /// </summary>
        public void OnSendUnits()
        {
            IsMenuOpened.Set(false);
            AppViewModel.Forms.Open(FormType.TroopsSendingForm,
                                    new TroopsSendingContext.State
                                    {
                                        FilterSettings = new TroopsFilterHelper.FilterSettings
                                                         {
                                                             OwnerId = AppModel.UserId,
                                                             TargetId = Member.UserId,
                                                             MapObjTypeId = MapObjectTypeId.UserOrLocation
                                                         },
                                        Filter = new TroopsFilterHelper.Filter
                                                 {
                                                     CategoryFilter = TroopsFilterCategories.ThisUserAll,
                                                     KindIdfilter = Model.Base.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.All,
                                                 },
                                        OrderId = TroopsOrderId.Reinforcement,
                                        SelectedSectorTroopsPayload = null,
                                        SelectedBunkerTroops = null
                                    });
        }

        #endregion

        #region Params

        /// <summary>
        /// Member and AllianceId drive the base Set. The two permission flags are read by the Nords
        /// subclass.
        /// </summary>
        public struct Params
        {
            public AllianceMember Member;
            public long AllianceId;
            public bool HasReturnAttackPermission;
            public bool HasReturnFromSlotPermission;
        }

        #endregion
    }
}
