/*
 * Serializes user edits so that one command runs at a time and at most one more may wait.
 * StateChanged tells listeners how much input to block, and AppModel.BackgroundGameCmdAllowed
 * stays false while any edit is in flight. Commands advance through ExecutePendingCommand and end
 * early through CancelCommands or UndoCommands.
 */
using System;
using Assets.ViewModel.Base.Common.Navigation;

namespace Assets.Model.Base.Network.GameServer
{
	public static class UserEditCmdQueue
	{
		public static event Action<UserEditState> StateChanged;

		private static IUserEditCmdQueueable _executingCmd;
		private static IUserEditCmdQueueable _pendingCmd;

		public static void ExecuteCommand(IUserEditCmdQueueable cmd)
		{
			// A third command arriving while one runs and one waits is refused with an exception
			// rather than queued.
			if (_pendingCmd != null)
			{
				throw new Exception("User Editing is blocked");
			}

			if (_executingCmd != null)
			{
				_pendingCmd = cmd;
				OnStateChanged(UserEditState.Blocked);
				return;
			}

			OnStateChanged(cmd.IsUiBlocker ? UserEditState.Blocked : UserEditState.ClickersBlocked);

			AppModel.BackgroundGameCmdAllowed = false;

			_executingCmd = cmd;
			_executingCmd.ExecuteImpl();
		}

		public static void ExecutePendingCommand()
		{
			// Promotes the waiting command; when there is none the queue is idle again, so
			// blocking is lifted and background commands are allowed again.
			_executingCmd = _pendingCmd;
			if (_executingCmd == null)
			{
				OnStateChanged(UserEditState.Unblocked);
				AppModel.BackgroundGameCmdAllowed = true;
				return;
			}

			_pendingCmd = null;

			OnStateChanged(_executingCmd.IsUiBlocker ? UserEditState.Blocked : UserEditState.ClickersBlocked);

			_executingCmd.ExecuteImpl();
		}

		public static void CancelCommands()
		{
			_executingCmd = null;

			if (_pendingCmd != null)
			{
				_pendingCmd.CancelImpl();
				_pendingCmd = null;
			}
		}

		public static void UndoCommands()
		{
			if (_executingCmd != null)
			{
				_executingCmd.UndoImpl();
				_executingCmd = null;
			}

			if (_pendingCmd != null)
			{
				_pendingCmd.CancelImpl();
				_pendingCmd = null;
			}

			OnStateChanged(UserEditState.Unblocked);
			AppModel.BackgroundGameCmdAllowed = true;
		}

		public static void OnStateChanged(UserEditState value)
		{
			var handler = StateChanged;
			if (handler != null) handler(value);
		}
	}
}
