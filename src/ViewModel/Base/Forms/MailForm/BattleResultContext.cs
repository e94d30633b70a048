/*
 * Shows a battle report chosen by State.MessageId. Each Refresh looks the message up and fills the
 * report row and the victory flag. It then puts the reading user's side note on the left and the
 * opponent's on the right, and sets the trophies. OnStateChanged arms a one-shot replay flag from
 * State.ShowBattle. Refresh starts the replay once the battle can be shown and clears the flag, so
 * refreshes caused by later message changes don't replay again. SetReportItem and
 * CheckIfBattleCanBeShown are virtual, so a derived form can change the row and the replay
 * condition.
 */
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.MailForm
{
    /// <summary>
    /// Battle result form for one battle report message: the report row, both sides' notes and
    /// the trophies won. Opened with ShowBattle, it starts the battle replay on its first refresh.
    /// </summary>
    public class BattleResultContext : FormContext<BattleResultContext.State>
    {
        public class State
        {
            public long? MessageId;
            public bool ShowBattle;
        }

        public readonly MilitaryReportItemContext ReportItemContext = new MilitaryReportItemContext();
        public readonly NoteContext LeftUser = new NoteContext();
        public readonly NoteContext RightUser = new NoteContext();
        public readonly BoolProperty IsVictory = new BoolProperty();
        public readonly BoolProperty BattleCanBeShown = new BoolProperty();
        public readonly Collection<TrophyItemBattleResultContext> Trophies = new Collection<TrophyItemBattleResultContext>();

        private bool _showBattlePending;

        protected override void OnStateChanged()
        {
            // Each new state resets the flag, and a state without ShowBattle disarms it.
            _showBattlePending = CurrentState != null && CurrentState.ShowBattle;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Messages.OnMessagesChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            CheckEmptyState();
            // With no message id, nothing is refilled and the properties keep their earlier
            // values.
            if (CurrentState.MessageId == null)
                return;

            var message = BattlegroundResultPopupContext.GetMessage(user, CurrentState.MessageId.Value);
            if (message == null || message.Body.BattleResult == null)
                return;

            var br = message.Body.BattleResult;
            // A user whose id is not the attacker's is treated as the defender.
            var isAttacker = br.AttackerUserId == user.Id;

            SetReportItem(user, new BaseReportContext.Parameters { Message = message });
            // Victory is judged from the user's side: an attacker whose side won, or a defender
            // whose attacker lost (AttackerWon false and isAttacker false gives true).
            IsVictory.Set(br.AttackerWon == isAttacker);
            BattleCanBeShown.Set(CheckIfBattleCanBeShown(br));

            var attackerNotes = AdvisersReportHelper.GetAttackerNotes(user, message);
            var defenderNotes = AdvisersReportHelper.GetDefenderNotes(user, message);
            UpdateNote(LeftUser, isAttacker ? attackerNotes : defenderNotes);
            UpdateNote(RightUser, isAttacker ? defenderNotes : attackerNotes);

            Trophies.Set(user, GetTrophiesContexts(user, message.Body));

            // While the battle can't be shown, the flag stays armed and a later refresh may still
            // start the replay.
            if (_showBattlePending && BattleCanBeShown)
            {
                _showBattlePending = false;
                OnShowBattle();
            }
        }

        public void OnShowBattle()
        {
            ReportItemContext.OnShowBattle();
        }

        protected virtual void SetReportItem(UserReadContext user, BaseReportContext.Parameters parameters)
        {
            ReportItemContext.Set(user, parameters);
        }

        protected virtual bool CheckIfBattleCanBeShown(BattleResult br)
        {
            return br != null;
        }

        /// <summary>
        /// Shows the side's user, location or raid location note; a side with none is shown as
        /// the computer side.
        /// </summary>
        public static void UpdateNote(NoteContext note, AdvisersReportHelper.Notes notes)
        {
            if (notes.UserNote != null)
                note.Set(notes.UserNote);
            else if (notes.LocationNote != null)
                note.Set(notes.LocationNote);
            else if (notes.RaidLocation != null)
                note.Set(notes.RaidLocation);
            else
                note.SetFake();
        }

        /// <summary>
        /// What the battle brought: the resources and troops taken in a raid and the resources
        /// robbed.
        /// </summary>
        public static IEnumerable<Trophies.Parameters> GetTrophiesContexts(UserReadContext user, MessageBody body)
        {
            // An empty list, not null, comes back for a missing body or battle result.
            var result = new List<Trophies.Parameters>();
            var br = body == null ? null : body.BattleResult;
            if (br == null)
                return result;

            // Raid trophies come before robbery trophies, and either part may be absent.
            if (br.RaidResult != null)
            {
                if (br.RaidResult.ResourcesTaken != null)
                    result.AddRange(br.RaidResult.ResourcesTaken.GetTrophiesContexts());
                if (br.RaidResult.Troops != null)
                    result.AddRange(br.RaidResult.Troops.GetTrophiesContexts());
            }

            if (br.RobberyResult != null && br.RobberyResult.Resources != null)
                result.AddRange(br.RobberyResult.Resources.GetTrophiesContexts());

            return result;
        }

        /// <summary>
        /// The form opens only for a report message the user has.
        /// </summary>
        public static bool ValidateOpend(State state)
        {
            // A missing state or id refuses the opening without reading the user.
            if (state == null || state.MessageId == null)
                return false;

            // Only the message's presence is checked here. A message with no battle result passes,
            // but Refresh then fills nothing.
            using (var user = AppModel.ReadUserOrUseCurrent())
                return BattlegroundResultPopupContext.GetMessage(user, state.MessageId.Value) != null;
        }
    }
}
