/*
 * Runs an auth-server command through the hooks HttpCmd calls for starting, success, failure and
 * finish. At each stage the subclass hook runs first, then the handler registered through the
 * fluent If* methods and held in the notifier. A success whose JSON turns out to be a fault is
 * sent down the error path. OnError and OnFinished are wrapped in try/catch, so an exception they
 * throw is logged and the notifier handler still runs.
 */
using System;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.Model.Base.Network.HttpServer;

namespace Assets.Model.Base.Network.AuthServer
{
	/// <summary>
	/// Auth-server command: the reply is parsed by the response, a fault goes to OnError and, unless
	/// disabled, to the error popup; subclass hooks run before the notifier.
	/// </summary>
	public abstract class BaseAuthCmd<TRequest, TResponse> : HttpCmd<TRequest, TResponse>, IAuthCmd
		where TRequest : AuthRequest
		where TResponse : AuthResponse, new()
	{
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		protected readonly CmdNotifier<IAuthCmd> Notifier;

		private bool _errorPopupEnabled = true;

		protected BaseAuthCmd()
		{
			// The notifier is given this command, so handlers can be passed the command as an
			// IAuthCmd.
			Notifier = new CmdNotifier<IAuthCmd>(this);
		}

		AuthRequest IAuthCmd.Request { get { return Request; } }
		AuthResponse IAuthCmd.Response { get { return Response; } }
		string ICmd.Tag { get { return Request.Tag; } }

		public BaseAuthCmd<TRequest, TResponse> SwitchNotifierToSyncMode()
		{
			// Every fluent setter returns this, so calls such as DisableErrorPopup().IfOk(...) can
			// be chained.
			Notifier.SwitchToSyncMode();
			return this;
		}

		public BaseAuthCmd<TRequest, TResponse> DisableErrorPopup()
		{
			_errorPopupEnabled = false;
			return this;
		}

		public BaseAuthCmd<TRequest, TResponse> IfStarting(Action<IAuthCmd> handler)
		{
			Notifier.SetOnStarting(handler);
			return this;
		}

		public BaseAuthCmd<TRequest, TResponse> IfOk(Action handler)
		{
			// The handler without parameters is wrapped in one that ignores the command.
			return IfOk(cmd => handler());
		}

		public BaseAuthCmd<TRequest, TResponse> IfOk(Action<IAuthCmd> handler)
		{
			Notifier.SetOnOk(handler);
			return this;
		}

		public BaseAuthCmd<TRequest, TResponse> IfError(Action handler)
		{
			return IfError(cmd => handler());
		}

		public BaseAuthCmd<TRequest, TResponse> IfError(Action<IAuthCmd> handler)
		{
			Notifier.SetOnError(handler);
			return this;
		}

		public BaseAuthCmd<TRequest, TResponse> IfFinished(Action<IAuthCmd> handler)
		{
			Notifier.SetOnFinished(handler);
			return this;
		}

		protected virtual bool OnStarting() { return false; }
		protected virtual void OnOk() { }
		protected virtual void OnFinished() { }

		protected virtual void OnError(FaultDto faultDto)
		{
			Log.WarnFormat("{0}: ERROR, FaultDto - {1}", Request.Tag, faultDto);
			// With the popup disabled, the fault is still logged, but no error processing or
			// global error event follows.
			if (!_errorPopupEnabled) return;

			AppModel.Errors.Process(faultDto, ErrorSource.Auth);
			StaticEvent.DispatchEnqueue(new GlobalEventAuthCmdError
			{
				Tag = Request.Tag,
				FaultDto = faultDto,
				Message = AppModel.Errors.GetMessage(faultDto, ErrorSource.Auth),
				NativePopup = AppModel.Errors.NeedNativePopup(faultDto, ErrorSource.Auth)
			});
		}

		protected sealed override bool OnHttpStarting()
		{
			try
			{
				// The finally block makes the notifier's starting handler run even when OnStarting
				// throws, and OnStarting's result is what is returned.
				return OnStarting();
			}
			finally
			{
				Notifier.OnStarting();
			}
		}

		protected sealed override void OnHttpOk(bool fromCommandCache = false)
		{
			// A reply that starts with "e" is a fault and takes the error path.
			if (!fromCommandCache && !Response.InitJsonOnOk())
			{
				// Replies taken from the command cache skip this JSON check and go straight to
				// OnOk.
				OnError_noexcept();
				return;
			}
			OnOk();
			Notifier.OnOk();
		}

		protected sealed override void OnHttpError(Exception e)
		{
			// The response builds its fault from the exception first, so OnError can read
			// Response.FaultDto.
			Response.InitJsonOnError(e);
			OnError_noexcept();
		}

		protected sealed override void OnHttpFinished()
		{
			try
			{
				OnFinished();
			}
			catch (Exception e)
			{
				// Request?.Tag keeps the log call from throwing when no request was set.
				Log.Error(string.Format("{0}: OnFinished() exception", Request?.Tag), e);
			}
			Notifier.OnFinished();
		}

		private void OnError_noexcept()
		{
			try
			{
				OnError(Response.FaultDto);
			}
			catch (Exception e)
			{
				Log.Error(string.Format("{0}: OnError() exception", Request?.Tag), e);
			}
			// The error handler runs after OnError whether or not OnError threw.
			Notifier.OnError();
		}
	}
}
