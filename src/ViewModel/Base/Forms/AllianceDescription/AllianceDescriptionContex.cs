/*
 * Shows another alliance's description and decides whether the user may send a membership request
 * or join its academy. Refresh reads the alliance note, sets both button flags and fills the info
 * control. OnJoinAlliance runs the academy join command, blocks the UI while it runs and listens
 * for the user's alliance to change. WaitForAllianceChange then closes this form and opens the
 * embassy on the alliance info tab.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Base.Forms.MailDialog;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.AllianceDescription
{
    public class AllianceDescriptionContex : FormContext<AllianceDescriptionContex.State>
    {
        public readonly AllianceInfoControlContext AllianceInfoControl = new AllianceInfoControlContext();
        public readonly BoolProperty ShowRequestButton = new BoolProperty();
        public readonly BoolProperty ShowJoinAllianceButton = new BoolProperty();
        public readonly BoolProperty LockJoinAllianceButton = new BoolProperty();
        private bool _userLevelIsEnough;
        private bool _waitJoinCommand;
        /// <summary>
        /// Owner of the alliance, filled on refresh and used as the mail recipient; it is -1 until
        /// the first refresh.
        /// </summary>
        private long _currentAllianceLeadId = -1;

        protected override void Refresh(UserReadContext user)
        {
            TitleText.Set(Localizer.Instance.Localize("forms-allianceDescriptionForm-formTitle"));
            var note = AppModel.AllianceNotes[CurrentState.AllianceId];
            // The alliance's own required level takes precedence; without one, the static minimum
            // member level applies.
            var minimumLevel = note.RequiredMemberLevel.HasValue
                ? note.RequiredMemberLevel.Value
                : StaticData.Current.AllianceData.MinimumMemberLevel;
            _currentAllianceLeadId = note.OwnerUserId;
            // Joining the academy is gated by the static minimum member level; minimumLevel above
            // feeds only the request button.
            _userLevelIsEnough = user.Experience.Level >= StaticData.Current.AllianceData.MinimumMemberLevel;
            // Each refresh resets the pending join flag.
            _waitJoinCommand = false;
            // A current capacity of zero counts as full.
            var academyIsFull = note.AcademyData.CurrentCapacity == 0;
            // The join button shows only to users without an alliance whose target academy still
            // has room.
            ShowJoinAllianceButton.Set(user.Alliance.HasAlliance
                ? false
                : !academyIsFull);

            // The request button shows only when every condition holds: no request to this
            // alliance is pending, the user is not an alliance leader, the user meets
            // minimumLevel, the academy is full and the join button is hidden. For example, a
            // level 10 user with no alliance and a required level of 5 sees it only once capacity
            // reaches 0.
            if (user.Alliance.UserAllianceRequests.Any(u => u.AllianceId == CurrentState.AllianceId) ||
                (user.Alliance.HasAlliance && user.Alliance.UserRankId == AllianceMemberRankId.Leader) ||
                !(user.Experience.Level >= minimumLevel && academyIsFull && !ShowJoinAllianceButton.Value))
                ShowRequestButton.Set(false);
            else
                ShowRequestButton.Set(true);

            AllianceInfoControl.Set(user, CurrentState.AllianceId, false, false);
        }

        public void OnSendRequest()
        {
            var requestCmd = new AddAllianceRequestCmd(CurrentState.AllianceId);

            // Only a successful request hides the button.
            requestCmd.IfOk(cmd => { ShowRequestButton.Set(false); })
               .Execute();
        }

        public void OnJoinAlliance()
        {
            // Taps are ignored while a join command is pending.
            if (_waitJoinCommand) return;
            if (!_userLevelIsEnough)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("Alliance_IncorrectLevelToJoinAcademy"));
                return;
            }

            var joinCmd = new AllianceJoinAcademyCmd(AppModel.AllianceNotes[CurrentState.AllianceId]);

            // On start the UI is blocked, the join button is hidden and a listener is attached to
            // alliance changes. On error the button returns and the listener is removed. The
            // finished handler unblocks the UI.
            joinCmd.IfStarting(cmd =>
                {
                    AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
                    ShowJoinAllianceButton.Set(false);
                    _waitJoinCommand = true;
                    using (var user = AppModel.ReadUserOrUseCurrent())
                    {
                        user.Alliance.OnChanged.Subscribe(WaitForAllianceChange,null);
                    }
                })
               .IfError(cmd =>
                   {
                       ShowJoinAllianceButton.Set(true);
                       _waitJoinCommand = false;
                       using (var user = AppModel.ReadUserOrUseCurrent())
                       {
                           user.Alliance.OnChanged.Unsubscribe(WaitForAllianceChange);
                       }
                   })
               .IfFinished(cmd => { AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked); })
               .Execute();
        }

        /// <summary>
        /// Unsubscribes itself on the first alliance change, so it runs once. If the form is no
        /// longer enabled it stops there; otherwise it closes this form synchronously before
        /// opening the embassy.
        /// </summary>
        private void WaitForAllianceChange(UserReadContext user)
        {
            user.Alliance.OnChanged.Unsubscribe(WaitForAllianceChange);
            if (!Enabled)
                return;
            AppViewModel.Forms.CloseSync();
            AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State { TabToOpen = EmbassyContext.Tab.AllianceInfo });
        }

        public void WriteToAllianceLead()
        {
            // Mail goes to the owner read on the last refresh.
            AppViewModel.Forms.Open(FormType.MailDialogForm, new MailDialogContext.State { UserId = _currentAllianceLeadId });
        }

        public class State
        {
            public long AllianceId;
        }
    }
}
