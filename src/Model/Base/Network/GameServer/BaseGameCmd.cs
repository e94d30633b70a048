/*
 * Runs game server commands and tracks connection health. Execute registers the command with
 * GameCmdCoordinator. The HTTP layer then calls OnHttpStarting, OnHttpOk or OnHttpError, and
 * OnHttpFinished; results are dropped when the command's session is no longer current, and
 * OnHttpFinished removes the command from the coordinator either way. GameServerConnectionStatus
 * counts consecutive HTTP failures across all commands. HandleError turns a fault into a global
 * error event whose dialog result can restart login or open support. Fluent setters configure the
 * request and Notifier callbacks.
 */
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.Model.Base.Network.HttpServer;
using Assets.Model.Base.Network.HttpServer.Failover;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Model.Base.Network.GameServer
{
    public static class GameServerConnectionStatus
	{
		/// <summary>
		/// Three failures in a row (counter 1, 2, 3) make IsReloginRequired true; a single success
		/// in between resets the counter to 0.
		/// </summary>
		public const int MaxErrorsInRow = 3;

		static int _errorsInRow;

		public static int ErrorsInRaw { get { return _errorsInRow; } }

		public static bool IsReloginRequired()
		{
			return _errorsInRow >= MaxErrorsInRow;
		}

		public static void OnHttpOk()
		{
			// Interlocked keeps the count consistent if callbacks arrive on different threads.
			System.Threading.Interlocked.Exchange(ref _errorsInRow, 0);
		}

		public static void OnHttpError()
		{
			System.Threading.Interlocked.Increment(ref _errorsInRow);
		}
	}

	public abstract class BaseGameCmd<TRequest, TResponse> : HttpCmd<TRequest, TResponse>, IGameCmd
		where TRequest : GameRequest
		where TResponse : GameResponse, new()
	{
		static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        protected readonly CmdNotifier<IGameCmd> Notifier;
        protected EventCategory EventCategory;

        GameRequest IGameCmd.Request { get { return Request; } }
	    GameResponse IGameCmd.Response { get { return Response; } }
		string ICmd.Tag { get { return Request.Tag; } }
		int IGameCmd.Session { get; set; }
		bool IGameCmd.IgnoreSession{ get { return _ignoreSession; } }

        public EventCategory Category { get { return EventCategory; } }

        bool _ignoreSession;
		bool _errorPopupEnabled = true;
		
		protected BaseGameCmd()
		{
			Notifier = new CmdNotifier<IGameCmd>(this);
			SetFailover(HttpFailover.ByGameServer);
		}

	    public BaseGameCmd<TRequest, TResponse> SwitchNotifierToSyncMode()
	    {
	        Notifier.SwitchToSyncMode();
	        return this;
	    }
		
		public BaseGameCmd<TRequest, TResponse> IgnoreSession()
		{
			_ignoreSession = true;
			return this;
		}

		public BaseGameCmd<TRequest, TResponse> SetCluster(GameCluster cluster)
		{
			var request = Request;
			// Uses the cluster's first segment address; a cluster with no addresses throws here.
			request.SetAddress(cluster.SegmentAddresses[0]);
			return this;
		}

		public BaseGameCmd<TRequest, TResponse> SetCluster(int clusterId)
		{
			var clusters = AppModel.Auth.GetClusters();
			if (clusters == null) throw new System.InvalidOperationException("Clusters not found");;

			// If no cluster has that id, Find yields null and the SegmentAddresses access below
			// throws.
			var cluster = clusters.Find(c => c.Id == clusterId);
			var request = Request;
			request.SetAddress(cluster.SegmentAddresses[0]);
			return this;
		}

		public BaseGameCmd<TRequest, TResponse> DisableErrorPopup()
		{
			_errorPopupEnabled = false;
			return this;
		}

		public BaseGameCmd<TRequest, TResponse> IfStarting(System.Action handler)
		{
			return IfStarting(cmd => handler());
		}

		public BaseGameCmd<TRequest, TResponse> IfStarting(System.Action<IGameCmd> handler)
		{
			Notifier.SetOnStarting(handler);
			return this;
		}

		public BaseGameCmd<TRequest, TResponse> IfOk(System.Action handler)
		{
			return IfOk(cmd => handler());
		}

		public BaseGameCmd<TRequest, TResponse> IfOk(System.Action<IGameCmd> handler)
		{
			Notifier.SetOnOk(handler);
			return this;
		}

		public BaseGameCmd<TRequest, TResponse> IfError(System.Action handler)
		{
			return IfError(cmd => handler());
		}

		public BaseGameCmd<TRequest, TResponse> IfError(System.Action<IGameCmd> handler)
		{
			Notifier.SetOnError(handler);
			return this;
		}

		public BaseGameCmd<TRequest, TResponse> IfFinished(System.Action handler)
		{
			return IfFinished(cmd => handler());
		}

		public BaseGameCmd<TRequest, TResponse> IfFinished(System.Action<IGameCmd> handler)
		{
			Notifier.SetOnFinished(handler);
			return this;
		}

		protected virtual bool OnStarting()
		{
			return false;
		}

		protected abstract void OnOk();

		protected virtual void OnError(FaultDto faultDto)
		{
			Log.WarnFormat("{0}: ERROR, FaultDto - {1}\n{2}/{3}",
				Request.Tag, Response.FaultDto.ToString(), GameServerConnectionStatus.ErrorsInRaw, GameServerConnectionStatus.MaxErrorsInRow);
			// DisableErrorPopup skips HandleError entirely, so AppModel.Errors.Process is not
			// called either; the warning above is still logged.
			if (_errorPopupEnabled) HandleError(faultDto, ErrorSource.GameCommand);
		}

		protected virtual void OnFinished() { }

		protected void HandleError(FaultDto faultDto, ErrorSource source, bool handleIfReloginOnly = false)
		{
			// Runs before the relogin check, so the fault is processed even when
			// handleIfReloginOnly returns early below.
			AppModel.Errors.Process(faultDto, source);

			var reloginRequired = GameServerConnectionStatus.IsReloginRequired();
			var isSilent = true;

		    // Auto-refresh faults force relogin only through the error streak and always stay
		    // silent. For other sources, AnotherUserSessionIsActive also forces relogin and makes
		    // it interactive.
		    if (source != ErrorSource.AutoRefresh)
			{
				reloginRequired |= faultDto.ErrorCode == ErrorCode.AnotherUserSessionIsActive;
			    isSilent = faultDto.ErrorCode != ErrorCode.AnotherUserSessionIsActive;
			}

			if (handleIfReloginOnly && !reloginRequired) return;

			var @event = new Utils.GlobalEventGameCmdError
			{
				Command = this,
				Message = AppModel.Errors.GetMessage(faultDto, source),
				Buttons = AppModel.Errors.GetButtons(faultDto, source, reloginRequired),
				NativePopup = AppModel.Errors.NeedNativePopup(faultDto, source),
				ResultProcessingAction = result =>
				{
					switch (result)
					{
						case ErrorDialogResult.Relogin:
							// A silent relogin keeps the default auth option; another active
							// session makes the user sign in interactively.
							AppModel.Auth.Option = isSilent ? AuthOption.Default : AuthOption.InteractionRequired;
							AppViewModel.Login.RequestRestart();
							break;
						case ErrorDialogResult.LogOut:
							AppModel.Auth.Option = AuthOption.InteractionRequired;
							AppViewModel.Login.RequestRestart();
							break;
                        case ErrorDialogResult.Support:
                            AppViewModel.KayakoSupport.OpenSupportForm();
						    break;
					}
				}
			};
			// Enqueued rather than shown here; the event carries the callback that acts on the
			// user's choice.
			Common.Events.StaticEvent.DispatchEnqueue(@event);
		}

		public override void Execute()
		{
			// A command the coordinator refuses is logged and never sent.
			if (!GameCmdCoordinator.TryAddCommand(this))
			{
				Log.WarnFormat("Command not executed. [Command: {0}]", ((ICmd)this).Tag);
				return;
			}

			base.Execute();
		}

		protected sealed override bool OnHttpStarting()
		{
            // Event need to be logged as soon as possible
            EventAnalytics.LogEvent(AppModel.Analytics, this);

			try
			{
				return OnStarting();
			}
			finally
			{
				// In finally, so the starting callback fires even when OnStarting throws.
				Notifier.OnStarting();
			}
		}

		protected sealed override void OnHttpOk(bool fromCommandCache = false)
		{
		    // Called before the session check, so it runs even for a stale reply.
		    AppModel.LogService.LogEndNetworkUnreachable();

			// A reply for a session that is no longer current is dropped: no parsing, no OnOk and
			// no notifier callbacks.
			if (!GameCmdCoordinator.IsCurrentSession(this)) return;
			
			// The HTTP round trip succeeded, so the error streak resets even if the body turns out
			// to be a server fault.
			GameServerConnectionStatus.OnHttpOk();
			// A cached result skips parsing and goes straight to OnOk with whatever Response
			// already holds.
			if (!fromCommandCache)
			{
				if (!Response.InitJsonOnOk(Request))
				{
					OnError_noexcept();
					return;
				}
			}

			OnOk();
			Notifier.OnOk();
		}

		protected sealed override void OnHttpError(System.Exception e)
		{
			if (!GameCmdCoordinator.IsCurrentSession(this)) return;

			// Explicit aborts and client-side logic errors do not count toward the relogin
			// threshold.
			if (!ExplicitlyAborted && !(e is ClientLogicException))
			{
				GameServerConnectionStatus.OnHttpError();
			}
			Response.InitJsonOnError(Request, Actions, e);
			OnError_noexcept();
		}

		protected sealed override void OnHttpFinished()
		{
			if (GameCmdCoordinator.IsCurrentSession(this))
			{
				OnFinished_noexcept();
			}
			// Outside the session check, so stale commands are released from the coordinator too.
			GameCmdCoordinator.RemoveCommand(this);
		}

		void OnError_noexcept()
		{
			// Catches exceptions from overrides so that Notifier.OnError still runs.
			try
			{
				OnError(Response.FaultDto);
			}
			catch (System.Exception e)
			{
				Log.Error(string.Format("{0}: OnError() exception", Request?.Tag), e);
			}

			Notifier.OnError();
		}

		void OnFinished_noexcept()
		{
			// Same guard for OnFinished, so Notifier.OnFinished always follows.
			try
			{
				OnFinished();
			}
			catch (System.Exception e)
			{
				Log.Error(string.Format("{0}: OnFinished() exception", Request?.Tag), e);
			}

			Notifier.OnFinished();
		}
	}
}
