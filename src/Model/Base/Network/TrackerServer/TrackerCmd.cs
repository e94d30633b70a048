/*
 * Subclasses call Init, chain IfOk and IfError to register handlers on the Notifier, and implement
 * OnOk. The sealed HTTP hooks then report the start, success, error and finish to the Notifier.
 */
using System;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.Model.Base.Network.HttpServer;

namespace Assets.Model.Base.Network.TrackerServer
{
	/// <summary>
	/// Tracker command; the server method is the class name without "Cmd" (CheckViberCmd sends
	/// "CheckViber").
	/// </summary>
	public abstract class TrackerCmd<T> : HttpCmd<TrackerRequest, TrackerResponse<T>>, ICmd
	{
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		protected readonly CmdNotifier<TrackerCmd<T>> Notifier;

		protected TrackerCmd()
		{
			Notifier = new CmdNotifier<TrackerCmd<T>>(this);
		}

		/// <summary>
		/// Reads Request, so Init must have run first.
		/// </summary>
		string ICmd.Tag { get { return Request.Tag; } }

		protected TrackerRequest Init()
		{
			var name = GetType().Name;
			// A class named PingCmd sends "Ping"; a name without the suffix is sent whole.
			var request = new TrackerRequest(name.EndsWith("Cmd") ? name.Substring(0, name.Length - 3) : name);
			Request = request;
			return request;
		}

		public TrackerCmd<T> IfOk(Action<TrackerCmd<T>> handler)
		{
			Notifier.SetOnOk(handler);
			return this;
		}

		public TrackerCmd<T> IfError(Action<TrackerCmd<T>> handler)
		{
			Notifier.SetOnError(handler);
			return this;
		}

		protected abstract void OnOk();

		protected sealed override bool OnHttpStarting()
		{
			Notifier.OnStarting();
			return false;
		}

		protected sealed override void OnHttpOk(bool fromCommandCache = false)
		{
			// When InitJsonOnOk fails, only the error handlers run and the subclass OnOk is
			// skipped.
			if (!Response.InitJsonOnOk(Request))
			{
				Notifier.OnError();
				return;
			}
			// An exception from the subclass OnOk is logged and swallowed, so the ok handlers
			// still run.
			try
			{
				OnOk();
			}
			catch (Exception e)
			{
				Log.Error(string.Format("{0}: OnOk() exception", Request.Tag), e);
			}
			Notifier.OnOk();
		}

		protected sealed override void OnHttpError(Exception e)
		{
			Response.InitJsonOnError(e);
			Notifier.OnError();
		}

		protected sealed override void OnHttpFinished()
		{
			Notifier.OnFinished();
		}
	}
}
