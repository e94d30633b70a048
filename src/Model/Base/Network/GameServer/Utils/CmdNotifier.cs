/*
 * Delivers a command's lifecycle callbacks in a fixed order, each registered at most once, and
 * routes them to the main thread when the notifier was created there. The state moves from
 * Inactive to Active on OnStarting, to Finishing on OnOk or OnError, and back to Inactive on
 * OnFinished; a call made out of order is logged and ignored. OnCancelled is accepted only while
 * Inactive and leaves the state unchanged.
 */
using System;
using Assets.Dependencies.Logging;

namespace Assets.Model.Base.Network.GameServer.Utils
{
	public class CmdNotifier<TCmd> where TCmd : ICmd
	{
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private readonly TCmd _cmd;

		private CmdState _state;

		private Action<TCmd> _onCancelled;
		private Action<TCmd> _onStarting;
		private Action<TCmd> _onOk;
		private Action<TCmd> _onError;
		private Action<TCmd> _onFinished;
		/// <summary>
		/// Captured once in the constructor: true when the notifier was created on the main thread,
		/// so later callbacks raised from other threads are queued back to it.
		/// </summary>
		private bool _enqueueToMainThread;

		public CmdNotifier(TCmd cmd)
		{
			_cmd = cmd;
			_enqueueToMainThread = AppModel.MainThread.IsCurrent;
		}

		public void SwitchToSyncMode()
		{
			_enqueueToMainThread = false;
		}

		public void SetOnCancelled(Action<TCmd> action)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}

			// Handlers are write-once; a second registration throws instead of replacing or
			// chaining the first.
			if (_onCancelled != null)
			{
				throw new InvalidOperationException("OnCancelled action is already set");
			}

			_onCancelled = action;
		}

		public void SetOnStarting(Action<TCmd> action)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}

			if (_onStarting != null)
			{
				throw new InvalidOperationException("OnStarting action is already set");
			}

			_onStarting = action;
		}

		public void SetOnOk(Action<TCmd> action)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}

			if (_onOk != null)
			{
				throw new InvalidOperationException("OnOk action is already set");
			}

			_onOk = action;
		}

		public void SetOnError(Action<TCmd> action)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}

			if (_onError != null)
			{
				throw new InvalidOperationException("OnError action is already set");
			}

			_onError = action;
		}

		public void SetOnFinished(Action<TCmd> action)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}

			if (_onFinished != null)
			{
				throw new InvalidOperationException("OnFinished action is already set");
			}

			_onFinished = action;
		}

		public void OnCancelled()
		{
			if (_state != CmdState.Inactive)
			{
				Log.ErrorFormat("{0}: invalid command state {1}, OnCancelled() expected Inactive", _cmd.Tag, _state);
				return;
			}

			Dispatch(_onCancelled);
		}

		public void OnStarting()
		{
			if (_state != CmdState.Inactive)
			{
				Log.ErrorFormat("{0}: invalid command state {1}, OnStarting() expected Inactive", _cmd.Tag, _state);
				return;
			}

			// The state advances before dispatch, so it changes even when no handler is set or the
			// callback is dropped.
			_state = CmdState.Active;
			Dispatch(_onStarting);
		}

		public void OnOk()
		{
			if (_state != CmdState.Active)
			{
				Log.ErrorFormat("{0}: invalid command state {1}, OnOk() expected Active", _cmd.Tag, _state);
				return;
			}

			_state = CmdState.Finishing;
			Dispatch(_onOk);
		}

		public void OnError()
		{
			if (_state != CmdState.Active)
			{
				Log.ErrorFormat("{0}: invalid command state {1}, OnError() expected Active", _cmd.Tag, _state);
				return;
			}

			_state = CmdState.Finishing;
			Dispatch(_onError);
		}

		public void OnFinished()
		{
			if (_state != CmdState.Finishing)
			{
				Log.ErrorFormat("{0}: invalid command state {1}, OnFinished() expected Finishing", _cmd.Tag, _state);
				return;
			}

			_state = CmdState.Inactive;
			Dispatch(_onFinished);
		}

		private void Dispatch(Action<TCmd> action)
		{
			if (action == null)
			{
				return;
			}

			var gameCmd = _cmd as IGameCmd;
			// Callbacks for a game command whose session is no longer current are dropped
			// silently.
			if (gameCmd != null && !GameCmdCoordinator.IsCurrentSession(gameCmd))
			{
				return;
			}

			try
			{
				// Runs inline in sync mode or when already on the main thread; otherwise the
				// callback is queued onto the main thread's event queue, and it is dropped if that
				// queue is null.
				if (!_enqueueToMainThread || AppModel.MainThread.IsCurrent)
				{
					action(_cmd);
				}
				else
				{
					var eventQueue = AppModel.MainThread.EventQueue;
					if (eventQueue == null)
					{
						return;
					}

					eventQueue.Enqueue(_cmd.Tag, action, _cmd);
				}
			}
			catch (Exception e)
			{
				// Exceptions thrown by an inline handler or by Enqueue are logged and not
				// rethrown.
				Log.Error(string.Format("{0}: notification error - {1}", _cmd.Tag, e.Message), e);
			}
		}
	}
}
