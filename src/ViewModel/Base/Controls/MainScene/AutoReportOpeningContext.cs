/*
 * Opens the battle result form for the newest unread battle report whenever messages are added to
 * the user's mailbox. The first refresh after initialization is skipped, so reports that already
 * exist when the context starts are not shown. Subclasses can narrow the level range or take over
 * with their own battle display.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.MailForm;

namespace Assets.ViewModel.Base.Controls.MainScene
{
	public class AutoReportOpeningContext : RefreshableContext
	{
		private bool _isFirstRefresh;

		public event Action OnAutoReportOpen;

		protected override void Initialize(UserReadContext user)
		{
			_isFirstRefresh = true;
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Messages.OnMessagesAdded);
		}

		protected override void Refresh(UserReadContext user)
		{
			// The first refresh only records the starting state.
			if (_isFirstRefresh)
			{
				_isFirstRefresh = false;
				return;
			}
			// The newest message is chosen by body time, so an older unread report is never
			// auto-opened when a newer message exists.
			var lastReport = user.Messages.Repository.Messages.OrderByDescending(m => m.Body.Time).FirstOrDefault();
			if (lastReport == null
				|| !lastReport.HasBattleResultData
				|| lastReport.Header.IsRead
				|| CheckIfReportIsOpened(lastReport.Header.Id)
				|| !CheckIfUserLevelSuitsRange(user)
				|| lastReport.Body.BattleResult.AttackerUserId == AppModel.UserId * -1
				|| TryShowBattle(user, lastReport))
			{
				return;
			}
			OpenReport(lastReport.Header.Id);
		}

		protected virtual bool TryShowBattle(UserReadContext user, Message report)
		{
			return false;
		}

		protected virtual bool CheckIfUserLevelSuitsRange(UserReadContext user)
		{
			// Default range covers levels 1 through 20 inclusive.
			return user.Experience.Level <= 20;
		}

		private static bool CheckIfReportIsOpened(long reportId)
		{
			var currentForm = AppViewModel.Forms.CurrentForm;
			// A report counts as already open only when the current form is the battle result form
			// and its state carries the same message id.
			if (currentForm == null || currentForm.Type != FormType.BattleResultForm)
				return false;
			var state = currentForm.CurrentContextState as BattleResultContext.State;
			return state != null && state.MessageId == reportId;
		}

		private void OpenReport(long reportId)
		{
			AppViewModel.Forms.Open(FormType.BattleResultForm, new BattleResultContext.State { MessageId = reportId });
			if (OnAutoReportOpen != null)
				OnAutoReportOpen();
		}
	}
}
