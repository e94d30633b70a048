/*
 * Subclasses call Init with a method name and input, then override OnStarting, OnOk and OnError.
 * The sealed HTTP hooks send a parsed reply to OnOk, and a bad reply or a transport failure to
 * OnError with the fault.
 */
using System;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Network.AuthServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.HttpServer;

namespace Assets.Model.Base.Network.LogServer
{
	/// <summary>
	/// POST of the input as JSON to the log server, method in the server-method header; the reply
	/// is the output as JSON or "e" + FaultDto, read like an auth reply.
	/// </summary>
	public abstract class LogCmd<TIn, TOut> : HttpCmd<LogCmd<TIn, TOut>.LogRequest, AuthResponse<TOut>>
	{
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		protected void Init(string method, TIn input)
		{
			Request = new LogRequest(method, input);
		}

		/// <summary>
		/// Whatever this returns is passed unchanged as the result of OnHttpStarting.
		/// </summary>
		protected virtual bool OnStarting() { return false; }
		protected virtual void OnOk(TOut result) { }
		protected virtual void OnError(FaultDto dto) { }

		protected sealed override bool OnHttpStarting()
		{
			return OnStarting();
		}

		protected sealed override void OnHttpOk(bool fromCommandCache = false)
		{
			// A reply from the command cache is not parsed again; otherwise, when InitJsonOnOk
			// returns false, OnError gets the fault and OnOk is skipped.
			if (!fromCommandCache && !Response.InitJsonOnOk())
			{
				OnError(Response.FaultDto);
				return;
			}
			OnOk(Response.Dto);
		}

		protected sealed override void OnHttpError(Exception e)
		{
			// Transport failures are logged as warnings, then InitJsonOnError turns the exception
			// into the fault that OnError receives.
			Log.Warn(string.Format("{0}: ERROR", Request.Tag), e);
			Response.InitJsonOnError(e);
			OnError(Response.FaultDto);
		}

		public class LogRequest : HttpRequest
		{
			private readonly TIn _input;
			private bool _built;

			public LogRequest(string method, TIn input)
			{
				var settings = AppModel.Settings.LogService;
				// Without log-service settings the Url stays null.
				Url = settings == null ? null : settings.Url;
				HttpMethod = "POST";
				Tag = method;
				_input = input;
			}

			protected sealed override void OnPreBuildWebRequest()
			{
				// The flag turns later calls into no-ops, so the header and body are added only
				// once.
				if (_built) return;
				HttpHeaders.Add("server-method", Tag);
				SetHttpBody(JsonMain.ToJsonStr(_input));
				_built = true;
			}
		}
	}
}
