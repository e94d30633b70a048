/*
 * Binds one alliance note to a card that offers joining the alliance's academy or sending a
 * membership request. Set copies the note into bound properties and decides which button shows
 * from academy capacity, the user's pending requests and the user's experience level.
 * OnSendRequest and OnEnterImmediately run commands whose starting and error callbacks flip wait
 * flags and button states, so repeated clicks are ignored while a command is running. Set clears
 * both wait flags, so calling it again re-enables clicks even if a command is still in flight.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.Embassy.Emblem;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls
{
    public class AllianceNoteContext : SimpleContext
    {
        public enum ButtonType
        {
            JoinAcademy,
            SendRequest
        }

        /// <summary>
        /// Set to true by a command's starting callback and cleared by its error callback or by
        /// Set; while true the matching click handler returns at once.
        /// </summary>
        private bool _waitJoinCommand;
        private bool _waitSendRequestCommand;
        /// <summary>
        /// Computed in Set against the alliance-wide minimum level, not the note's required level,
        /// and checked only by OnEnterImmediately.
        /// </summary>
        private bool _userLevelIsEnough;

        #region Binded properties

        public readonly StringProperty AllianceName = new StringProperty();
        public readonly StringProperty ShortName = new StringProperty();
        public readonly StringProperty Logo = new StringProperty();

        public readonly StringProperty MembersCount = new StringProperty();
        public readonly LongProperty MembersCountNumber = new LongProperty();
        public readonly StringProperty RequiredLevel = new StringProperty();
        public readonly IntProperty RequiredLevelNumber = new IntProperty();

        public readonly BoolProperty ShowSendRequestButton = new BoolProperty();
        public readonly BoolProperty SendRequestButtonLocked = new BoolProperty();
        public readonly BoolProperty ShowJoinAllianceButton = new BoolProperty();
        public readonly BoolProperty JoinAllianceButtonLocked = new BoolProperty();

        public readonly BoolProperty ShowSuccessfulRequest = new BoolProperty();

        public readonly AllianceEmblemContext Emblem = new AllianceEmblemContext();

        #endregion

        public AllianceNoteContext()
        {
        }

        /// <summary>
        /// Stays -1 until a non-null note is set; the request command and the emblem use this id.
        /// </summary>
        private long _allianceId = -1;
        public long AllianceId
        {
            get { return _allianceId; }
        }

        public AllianceNote Note { get; private set; }

        public void Set(UserReadContext user, long allianceId, bool isAcademy)
        {
            Set(user, AppModel.AllianceNotes[allianceId], isAcademy);
        }

        public void Set(UserReadContext user, AllianceNote note, bool isAcademy)
        {
            _waitJoinCommand = false;
            _waitSendRequestCommand = false;
            Note = note;
            // With a null note only the wait flags and Note change; every bound property and the
            // alliance id keep their earlier values.
            if (Note == null)
            {
                return;
            }

            _allianceId = Note.Id;

            AllianceName.Set(Note.Name);
            ShortName.Set(Note.ShortName);
            Logo.Set(Note.Logo);

            MembersCount.Set(Localizer.Instance.Localize("controls-allianceInfoControl-membersSimple", Note.MembersCount));
            MembersCountNumber.Set(Note.MembersCount);

            int level = StaticData.Current.AllianceData.MinimumMemberLevel;

            // The displayed level is the note's own required level only when the academy is off or
            // has zero capacity; otherwise it is the static minimum, e.g. an academy with capacity
            // 5 shows the minimum even if the note requires 20.
            if (!Note.AcademyData.AcademyEnabled || Note.AcademyData.CurrentCapacity == 0)
            {
                if (Note.RequiredMemberLevel != null)
                {
                    level = Note.RequiredMemberLevel.Value;
                }
            }

            _userLevelIsEnough = user.Experience.Level >= StaticData.Current.AllianceData.MinimumMemberLevel;

            RequiredLevel.Set(string.Format("{0} {1}", Localizer.Instance.Localize("controls-allianceInfoControl-requiredLevel"), level));
            RequiredLevelNumber.Set(level);

            Emblem.Set(Logo, _allianceId, Note.Name);
            // A pending request to this alliance is detected from the user's own request list.
            bool hasRequest = user.Alliance.UserAllianceRequests.Any(u => u.AllianceId == _allianceId);

            bool isAcademyExists = Note.AcademyData.CurrentCapacity != 0;

            // The lock on the send-request button uses the note's required level, or the minimum
            // when the note has none, whether or not an academy exists.
            int requiredLevel = Note.RequiredMemberLevel ??
                                StaticData.Current.AllianceData.MinimumMemberLevel;
            bool enoughLevel = user.Experience.Level >= requiredLevel;

            // An academy with spare capacity shows the join button; otherwise the send-request
            // button appears only when no request is pending, and the success marker shows
            // whenever one is pending.
            ShowJoinAllianceButton.Set(isAcademyExists);
            ShowSuccessfulRequest.Set(hasRequest);
            ShowSendRequestButton.Set(!isAcademyExists && !hasRequest);
            SendRequestButtonLocked.Set(!enoughLevel);
        }

        /// <summary>
        /// Raised by OnEnterImmediately after the level check passes and before the join command is
        /// built.
        /// </summary>
        public event Action OnJoinCmdInited;

        public void LockJoinAllianceButton()
        {
            JoinAllianceButtonLocked.Set(true);
        }

        public void LockSendRequestButton()
        {
            SendRequestButtonLocked.Set(true);
        }

        public void OnNoteAddClick()
        {
        }

        public void OnSendRequest()
        {
            if (_waitSendRequestCommand)
            {
                return;
            }

            var cmd = new AddAllianceRequestCmd(_allianceId);

            // Starting hides the button and blocks repeats, Ok shows a message and the success
            // marker, and Error restores the button; after success the flag stays set, so further
            // requests are ignored until the next Set.
            cmd.IfStarting(cmd1 =>
                               {
                                   _waitSendRequestCommand = true;
                                   ShowSendRequestButton.Set(false);
                               }).IfOk(cmd1 =>
                                           {
                                               AppViewModel.Dialogs.OpenMessageBox(
                                                   Localizer.Instance.Localize(
                                                       "popups-embassyAlliances-allianceRequestSent"), DialogResult.Ok);
                                               
                                               ShowSuccessfulRequest.Set(true);
                                           }).IfError(cmd1 =>
                                                          {
                                                              _waitSendRequestCommand = false;
                                                              ShowSendRequestButton.Set(true);
                                                          }).Execute();
        }

        public void OnEnterImmediately()
        {
            if (_waitJoinCommand)
            {
                return;
            }

            // Users below the alliance minimum get a message box and no command is sent.
            if (!_userLevelIsEnough)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("Alliance_IncorrectLevelToJoinAcademy"),
                                                    DialogResult.Ok);
                return;
            }

            if (OnJoinCmdInited != null)
            {
                OnJoinCmdInited();
            }

            var cmd = new AllianceJoinAcademyCmd(Note);

            // Only the error callback releases the lock; after a successful join the button stays
            // locked and further clicks are ignored until Set runs again.
            cmd.IfStarting(cmd1 =>
                               {
                                   _waitJoinCommand = true;
                                   JoinAllianceButtonLocked.Set(true);
                               }).IfError(cmd1 =>
                                              {
                                                  _waitJoinCommand = false;
                                                  JoinAllianceButtonLocked.Set(false);
                                              }).Execute();
        }
    }
}
