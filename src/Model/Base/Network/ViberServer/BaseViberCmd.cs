/*
 * Base for commands that call the Viber HTTP API. It routes the sealed HttpCmd hooks to
 * overridable OnStarting, OnOk, OnError and OnFinished methods and to handlers stored on a
 * CmdNotifier. IfStarting, IfOk, IfError and IfFinished each store one handler and return the
 * command, so calls can be chained before it runs. A reply counts as OK only if the response
 * parses and reports ViberErrorCode.Success; otherwise the error path runs with the response's
 * ErrorCode. Exceptions from subclass OnError and OnFinished are logged, so the notifier handlers
 * still fire.
 */
using System;

using Assets.Dependencies.Logging;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.Model.Base.Network.HttpServer;

namespace Assets.Model.Base.Network.ViberServer
{
	public abstract class BaseViberCmd<TRequest, TResponse> : HttpCmd<TRequest, TResponse>, ICmd
		where TRequest : ViberRequest
		where TResponse : ViberResponse, new()
	{
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		protected readonly CmdNotifier<BaseViberCmd<TRequest, TResponse>> Notifier;

		protected BaseViberCmd()
		{
			Notifier = new CmdNotifier<BaseViberCmd<TRequest, TResponse>>(this);
		}

		string ICmd.Tag
		{
			get { return Request.Tag; }
		}

		public BaseViberCmd<TRequest, TResponse> SwitchNotifierToSyncMode()
		{
			Notifier.SwitchToSyncMode();
			return this;
		}

		public BaseViberCmd<TRequest, TResponse> IfStarting(Action<BaseViberCmd<TRequest, TResponse>> handler)
		{
			Notifier.SetOnStarting(handler);
			return this;
		}

		public BaseViberCmd<TRequest, TResponse> IfOk(Action<BaseViberCmd<TRequest, TResponse>> handler)
		{
			Notifier.SetOnOk(handler);
			return this;
		}

		public BaseViberCmd<TRequest, TResponse> IfError(Action<BaseViberCmd<TRequest, TResponse>> handler)
		{
			Notifier.SetOnError(handler);
			return this;
		}

		public BaseViberCmd<TRequest, TResponse> IfFinished(Action<BaseViberCmd<TRequest, TResponse>> handler)
		{
			Notifier.SetOnFinished(handler);
			return this;
		}


		protected virtual bool OnStarting() { return false; }
		protected abstract void OnOk();
		protected virtual void OnError(ViberErrorCode errorCode) { }
		protected virtual void OnFinished() { }


		protected sealed override bool OnHttpStarting()
		{
			var result = false;
			try
			{
				result = OnStarting();
			}
			finally
			{
				// Sits in finally so the starting handler runs even if OnStarting throws; that
				// exception still propagates afterwards.
				Notifier.OnStarting();
			}
			return result;
		}

		protected sealed override void OnHttpOk(bool fromCommandCache = false)
		{
			// Replies served from the command cache skip InitJsonOnOk and go straight to OnOk.
			if (!fromCommandCache)
			{
				if (!Response.InitJsonOnOk())
				{
					OnError_noexcept();
					return;
				}
			}
			OnOk();
			Notifier.OnOk();
		}

		protected sealed override void OnHttpError(Exception e)
		{
			// The exception is not passed on; OnError gets Response.ErrorCode, which keeps its
			// default unless InitJsonOnOk has set it.
			OnError_noexcept();
		}

		protected override void OnHttpFinished()
		{
			OnFinished_noexcept();
		}


		private void OnError_noexcept()
		{
			try
			{
				OnError(Response.ErrorCode);
			}
			catch (Exception e)
			{
				Log.Error(string.Format("{0}: OnError() exception", Request?.Tag), e);
			}
			Notifier.OnError();
		}

		private void OnFinished_noexcept()
		{
			try
			{
				OnFinished();
			}
			catch (Exception e)
			{
				Log.Error(string.Format("{0}: OnFinished() exception", Request?.Tag), e);
			}

			Notifier.OnFinished();
		}
	}
}
