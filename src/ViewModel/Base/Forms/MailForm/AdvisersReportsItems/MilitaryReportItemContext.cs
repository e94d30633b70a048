/*
 * Extends the base report row for battle and reinforcement messages. Set(user, value) chooses the
 * action and result codes from the message type, picks an avatar from the report notes and fills
 * the loss values from AdvisersReportHelper. When the row sits in the battle result form,
 * SetNavigation must run after Set, because it looks up MessageId in the sorted military report
 * list to find the neighbour ids the two click handlers use. ShowDetails, the click handlers and
 * OnShowBattle lead either to the animated battle replay or to the battle result form. Closing an
 * animation queues a form to reopen through AutoFirstOpenContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.AbTests;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems
{
    public class MilitaryReportItemContext : BaseReportContext, ISettableContext2<BaseReportContext.Parameters>
    {
        /// <summary>
        /// Mirrors the state returned in AdvisersReportHelper's military details and is stored as
        /// an int in State.
        /// </summary>
        public enum States
        {
            Win,
            Lose,
            Reinforcement
        }

        public enum Result
        {
            Positive,
            Negative
        }

        /// <summary>
        /// Codes written as ints into the inherited ReportType. Both Set and SetReportType map onto
        /// these values.
        /// </summary>
        public enum ActionType
        {
            Robbery,
            Intelligence,
            Reinforcement,
            Occupation
        }

        public readonly IntProperty ResultType = new IntProperty();
        public readonly StringProperty Description = new StringProperty(string.Empty);
        public readonly StringProperty LeftValue = new StringProperty(string.Empty);
        public readonly StringProperty RightValue = new StringProperty(string.Empty);
        public readonly AvatarExtendedContext Avatar = new AvatarExtendedContext();

        public readonly BoolProperty ShowPreviousReport = new BoolProperty();
        public readonly BoolProperty ShowNextReport = new BoolProperty();
        public readonly BoolProperty ShowLabel = new BoolProperty();
        /// <summary>
        /// Starts true, and only SetNavigation turns it off.
        /// </summary>
        public readonly BoolProperty ShowResultDetails = new BoolProperty(true);

        public readonly BoolProperty FirstReinforcement = new BoolProperty();
        public readonly BoolProperty FirstAttack = new BoolProperty();
        public readonly BoolProperty BattleCaBeShow = new BoolProperty();

        /// <summary>
        /// After SetNavigation this holds exactly two ids. Slot 0 is the report after this one in
        /// the sorted list and slot 1 the one before, with -1 meaning none. It is empty until then,
        /// so SetNavigation must run before either click handler, since both read the two slots.
        /// </summary>
        private readonly List<long> _nearestReports = new List<long>();

        public readonly IntProperty State = new IntProperty();

        /// <summary>
        /// Set only by SetNavigation. Delete uses it to tell the battle result form apart from a
        /// plain mail list row.
        /// </summary>
        private bool _isBattleResultForm;
        /// <summary>
        /// Raised with a report id when a neighbour report should be shown without an animated
        /// battle.
        /// </summary>
        public event Action<long> NavigationButtonClick;

        /// <summary>
        /// base.Set runs first and also returns on null, so a null value changes nothing. Message
        /// types not listed below leave ReportType and ResultType at their earlier values.
        /// </summary>
        public void Set(UserReadContext user, Parameters value)
        {
            base.Set(value);

            if (value == null)
            {
                return;
            }

            switch (value.Message.Body.TypeId)
            {
                case MessageTypeId.ReinforcmentArrived:
                case MessageTypeId.TroopsSentBack:
                    FirstReinforcement.Set(false);
                    ReportType.Set((int) ActionType.Reinforcement);
                    ResultType.Set((int) Result.Positive);
                    break;
                // For battles, the won state picks Positive or Negative, and the attacker's troop
                // order picks the action code. Orders outside the four handled ones leave
                // ReportType unchanged.
                case MessageTypeId.BattleResult:
                    ResultType.Set(AdvisersReportHelper.GetWonState(value.Message)
                                       ? (int) Result.Positive
                                       : (int) Result.Negative);
                    SetReportType(value.Message.Body.BattleResult.AttackerTroopsOrder);
                    // FirstAttack is true when the attacker id equals the current user id negated.
                    FirstAttack.Set(value.Message.Body.BattleResult.AttackerUserId ==
                                    -1L*AppModel.UserId);
                    break;
            }


            AdvisersReportHelper.Notes notes = AdvisersReportHelper.GetNotes(value.Message);

            // Avatar sources are tried in priority order: user note, location note, raid location,
            // then Morgana. If none matches, the avatar keeps its previous contents.
            if (notes.UserNote != null)
            {
                Avatar.Set(notes.UserNote);
            }
            else if (notes.LocationNote != null)
            {
                Avatar.Set(notes.LocationNote);
            }
            else if (notes.RaidLocation != null)
            {
                Avatar.Set(notes.RaidLocation);
            }
            else if (notes.IsMorgana)
            {
                Avatar.SetMorgana();
            }

            AdvisersReportHelper.MilitaryDetails details = AdvisersReportHelper.GetMilitaryDetails(user,
                                                                                                   value.Message);

            // Reinforcement reports show no losses caption.
            Description.Set(details.State == States.Reinforcement
                                ? string.Empty
                                : Localizer.Instance.Localize("mailForm-militaryReportItem-losses"));

            LeftValue.Set(details.LeftValue);
            RightValue.Set(details.RightValue);
            State.Set((int) details.State);

            // Only battle messages carry BattleResult. For other messages BattleCaBeShow keeps its
            // previous value.
            if (value.Message.Body.BattleResult == null)
            {
                return;
            }

            BattleCaBeShow.Set(
                BattleResultHelper.BattleCanBeShown(
                    value.Message.Body.BattleResult));
        }

        private void SetReportType(TroopsOrderId order)
        {
            switch (order)
            {
                case TroopsOrderId.Reinforcement:
                    ReportType.Set((int) ActionType.Reinforcement);
                    break;
                case TroopsOrderId.Occupation:
                    ReportType.Set((int) ActionType.Occupation);
                    break;
                case TroopsOrderId.Robbery:
                    ReportType.Set((int) ActionType.Robbery);
                    break;
                case TroopsOrderId.Intelligence:
                    ReportType.Set((int) ActionType.Intelligence);
                    break;
            }
        }

        /// <summary>
        /// Puts the row in navigation mode for the battle result form, hiding details and forcing
        /// edit mode on. Neighbours come from MailHelper's military list in the order it returns.
        /// Example: ids [30, 20, 10] with MessageId 20 give index 1, so slot 0 is 10 and slot 1 is
        /// 30. For MessageId 30 slot 1 is -1, and for 10 slot 0 is -1.
        /// </summary>
        public virtual void SetNavigation(UserReadContext user)
        {
            ShowResultDetails.Set(false);
            IsInEditMode.Set(true);

            _isBattleResultForm = true;
            _nearestReports.Clear();
            IEnumerable<Parameters> reports = MailHelper.GetMilitaryReports(user, MilitaryMailContext.MilitaryType);
            List<long> sortedList = reports.Select(report => report.Message.Header.Id).ToList();

            // If MessageId is not in the list, IndexOf gives -1. Slot 1 then becomes -1 and slot 0
            // the first id, or -1 when the list is empty.
            int index = sortedList.IndexOf(MessageId.Value);

            _nearestReports.Add(index >= sortedList.Count - 1 ? -1 : sortedList[index + 1]);
            _nearestReports.Add(index <= 0 ? -1 : sortedList[index - 1]);

            // ShowPreviousReport follows slot 0 and ShowNextReport follows slot 1. The label shows
            // when either neighbour exists.
            ShowPreviousReport.Set(_nearestReports[0] != -1);
            ShowNextReport.Set(_nearestReports[1] != -1);
            ShowLabel.Set(ShowPreviousReport.Value || ShowNextReport.Value);
        }

        /// <summary>
        /// Tries the animated replay first and opens the battle result form only when TryOpenBattle
        /// declines. Marking read comes afterwards because TryOpenBattle requires the stored
        /// message to still be unread.
        /// </summary>
        public override void ShowDetails()
        {
            if (!TryOpenBattle(MessageId))
            {
                AppViewModel.Forms.Open(FormType.BattleResultForm,
                                        new BattleResultContext.State {MessageId = MessageId});
            }

            base.ShowDetails();
        }

        /// <summary>
        /// Returns true only when all of these hold: the user is in the always-animate test group,
        /// the user level does not exceed the configured auto-play level (when one is set), and the
        /// stored message has battle data that can be shown and is still unread. Example: with a
        /// limit of 10, level 11 returns false and level 10 carries on.
        /// </summary>
        private bool TryOpenBattle(long messageId, bool showAlert = false)
        {
            if (AppModel.AbTest.IsUserInGroup(
                    AbTestGroupId.ShowAnimatedBattleAlways))
            {
                Message message;
                using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
                {
                    int? autoReplayBattleMaxLevel = AppModel.Settings.Features.AutoPlayBattleReportLevel;
                    if (autoReplayBattleMaxLevel != null &&
                        (autoReplayBattleMaxLevel.HasValue && user.Experience.Level > autoReplayBattleMaxLevel.Value))
                    {
                        return false;
                    }

                    message = user.Messages.Repository.GetMessage((int) messageId);
                }

                if (message != null && message.HasBattleResultData &&
                    BattleResultHelper.BattleCanBeShown(message.Body.BattleResult) && !message.Header.IsRead)
                {
                    // With showAlert, the replay waits on a Yes/No dialog. Yes moves this row to
                    // that message id and plays the battle, and No hands the id to
                    // NavigationButtonClick. True is returned before the user answers, so callers
                    // skip their own navigation.
                    if (showAlert)
                    {
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("alert-battle-openBatlte"),
                                                            DialogResult.Yes |
                                                            DialogResult.No,
                                                            true,
                                                            result =>
                                                                {
                                                                    switch (result)
                                                                    {
                                                                        case DialogResult.Yes:
                                                                            MessageId.Set(messageId);
                                                                            AppViewModel.MainScene.OpenBattle(
                                                                                messageId, OnCloseAnimation);
                                                                            break;
                                                                        case DialogResult.No:
                                                                            NavigationButtonClick(messageId);
                                                                            break;                                                                        
                                                                    }
                                                                });
                    }
                    else
                    {
                        AppViewModel.MainScene.OpenBattle(messageId, OnCloseAnimation);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Plays this row's battle after marking it read. On close, the mail form reopens on the
        /// military reports tab, unlike the OnCloseAnimation path, which reopens the battle result
        /// form.
        /// </summary>
        public void OnShowBattle()
        {
            MarkAsRead();
            AppViewModel.MainScene.OpenBattle(MessageId.Value, OnCloseButtleAnimation);
        }

        /// <summary>
        /// Reads MessageId when the animation closes, which is why the dialog's Yes branch sets
        /// MessageId before calling OpenBattle.
        /// </summary>
        private void OnCloseAnimation()
        {
            AutoFirstOpenContext.RequiredFormTypes.Add(new AutoFirstOpenContext.FormQuery(FormType.BattleResultForm,
                                                                                          new BattleResultContext.State
                                                                                              {
                                                                                                  MessageId = MessageId
                                                                                              }));
        }

        private void OnCloseButtleAnimation()
        {
            AutoFirstOpenContext.RequiredFormTypes.Add(new AutoFirstOpenContext.FormQuery(
                                                           FormType.MailForm,
                                                           new MailBaseContext.State(MailBaseContext.Tab.MilitaryReports)));
        }

        /// <summary>
        /// After the base removal, only the battle result form navigates. A preceding mail form is
        /// dropped from history, a fresh mail form opens on the military tab, and RemovePrevious
        /// then removes the entry Forms reports as previous.
        /// </summary>
        public override void Delete()
        {
            base.Delete();

            if (!_isBattleResultForm)
            {
                return;
            }

            if (AppViewModel.Forms.PreviousForm != null && AppViewModel.Forms.PreviousForm.Type == FormType.MailForm)
            {
                AppViewModel.Forms.RemovePrevious();
            }

            AppViewModel.Forms.Open(FormType.MailForm, new MailBaseContext.State(MailBaseContext.Tab.MilitaryReports));
            AppViewModel.Forms.RemovePrevious();
        }

        /// <summary>
        /// Slot 1 is the earlier neighbour in the sorted list. Nothing happens when there is none
        /// or no listener is attached. Otherwise a qualifying battle is offered through a dialog,
        /// and if there is none the listener gets the id.
        /// </summary>
        public void ShowNextReportClick()
        {
            if (_nearestReports[1] == -1 || NavigationButtonClick == null)
            {
                return;
            }

            if (!TryOpenBattle(_nearestReports[1], true))
            {
                NavigationButtonClick(_nearestReports[1]);
            }
        }

        /// <summary>
        /// Same flow as ShowNextReportClick, but for slot 0, the later neighbour in the sorted
        /// list.
        /// </summary>
        public void ShowPreviousReportClick()
        {
            if (_nearestReports[0] == -1 || NavigationButtonClick == null)
            {
                return;
            }

            if (!TryOpenBattle(_nearestReports[0], true))
            {
                NavigationButtonClick(_nearestReports[0]);
            }
        }
    }
}
