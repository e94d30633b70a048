/*
 * Runs one HTTP exchange per command object asynchronously, with optional HTTP caching, a timeout
 * timer and retries driven by an IHttpFailover. Execute moves _state from not-executed to
 * executing. Start then either finishes at once through OnHttpStarting or queues
 * BeginGetRequestStream on the thread pool. EndGetRequestStream writes the body and EndGetResponse
 * reads, decompresses and hands the result to OnHttpOk. When the timer fires, HandleTimeout aborts
 * the request in the retry-allowed state, and the failure reaches HandleException, which either
 * restarts with the next timeout or reports OnHttpError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Common.Errors.Handlers;
using Assets.Model.Base.Common.Logging.Records;
using Assets.Model.Base.Network.HttpServer.Caching;
using Assets.Model.Base.Network.HttpServer.Failover;
using Assets.Model.Base.Network.HttpServer.Utils;
using Json.Core;
using Zlib;

namespace Assets.Model.Base.Network.HttpServer
{
	public abstract class HttpCmd
	{
		/// <summary>
		/// Runs once before the first command of any type, raising the default per-host connection
		/// limit to 10 and initialising HttpsHandler.
		/// </summary>
		static HttpCmd()
		{
			ServicePointManager.DefaultConnectionLimit = 10;
			HttpsHandler.Init();
		}

		protected HttpCmd()
		{
		}
	}

	/// <summary>
	/// Subclasses supply the request and the OnHttpOk/OnHttpError handlers. An instance serves a
	/// single execution, since Execute accepts only the not-executed state and _state is never set
	/// back to it.
	/// </summary>
	public abstract class HttpCmd<TRequest, TResponse> : HttpCmd, IHttpCmd
		where TRequest : HttpRequest
		where TResponse : HttpResponse, new()
	{
		private const int DefaultTimeout = 30 * 1000;
		private const int BufferSize = 4 * 1024;

		private const int NotExecutedState = 0;
		private const int RequestExecutingState = 1;
		private const int RequestExplicitlyAbortedState = 2;
		private const int RequestExplicitlyAbortedTrySendRetryState = 3;

		private const int FirstRetryNumber = 1;
		private const int TimeoutInifinite = -1;

		private TRequest _request;
		private IHttpFailover _failover;

		private int _state;
		private string _requestId;

		private HttpWebRequest _httpWebRequest;
		private WebHeaderCollection _httpResponseHeaders;
		private int _retryNumber;

		private Stopwatch _stopwatch;

		private Timer _timer;
		private long _bytesRead;

		protected HttpCmd()
		{
			// Commands start without failover; subclasses switch it on through SetFailover before
			// Execute.
			_failover = HttpFailover.Disabled;
			Actions = new List<CommandAction>();
			Timeout = DefaultTimeout;
		}

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public TRequest Request
		{
			[DebuggerStepThrough]
			get
			{
				return _request;
			}
			set
			{
				// Once a non-null request is set, any further assignment throws.
				if (_request != null)
				{
					throw new InvalidOperationException("The request is already set");
				}
				_request = value;
			}
		}

		public TResponse Response { [DebuggerStepThrough] get; private set; }

		public List<CommandAction> Actions { [DebuggerStepThrough] get; private set; }

		public bool UseHttpCache { [DebuggerStepThrough] get; set; }

		public int Timeout { [DebuggerStepThrough] get; set; }

		public bool RequestExecuting { [DebuggerStepThrough] get { return _state == RequestExecutingState; } }
		public bool ExplicitlyAborted { [DebuggerStepThrough] get { return _state == RequestExplicitlyAbortedState; } }
		public bool ExplicitlyAbortedWithRetry { [DebuggerStepThrough] get { return _state == RequestExplicitlyAbortedTrySendRetryState; } }

		protected void SetFailover(IHttpFailover failover)
		{
			var state = _state;
			// Refused in every state past not-executed, including after an abort or a finished
			// run.
			if (state > NotExecutedState)
			{
				throw new InvalidOperationException("Cannot set failower because execution is in progress");
			}
			_failover = failover;
			// The first attempt takes Timeouts[0] only when Retries is 2 or more (three or more
			// timeouts); with a single retry the existing Timeout stays.
			if (_failover.Retries > FirstRetryNumber)
			{
				Timeout = _failover.Timeouts[FirstRetryNumber - 1];
			}
		}

		public virtual void Execute()
		{
			if (_request == null)
			{
				throw new InvalidOperationException("Request must be set before command execution (e.g. use InitRequest() method)");
			}
			// The compare-exchange lets exactly one caller move 0 to 1; a second Execute, or one
			// after an abort, throws.
			if (Interlocked.CompareExchange(ref _state, RequestExecutingState, NotExecutedState) != NotExecutedState)
			{
				throw new InvalidOperationException("Cannot execute because execution is in progress");
			}
			Start();
		}

		public void Abort()
		{
			AbortRequest(false);
		}

		private void AbortRequest(bool trySendRetry)
		{
			try
			{
				Actions.Add(CommandActionType.Abort);

				// State 3 marks a timeout abort that HandleException may turn into a retry; state
				// 2 marks a caller abort, which blocks retries.
				int state = !trySendRetry
					? RequestExplicitlyAbortedState
					: RequestExplicitlyAbortedTrySendRetryState;

				// Only an executing command is aborted; repeated or late calls still record the
				// Abort action and then return.
				if (Interlocked.CompareExchange(ref _state, state, RequestExecutingState) != RequestExecutingState)
				{
					return;
				}

				var request = _httpWebRequest;
				// Before the web request exists only the state changes; for a caller abort, the
				// ExplicitlyAborted check in BeginGetRequestStream then throws instead of sending.
				if (request == null)
				{
					return;
				}

				StopTimer();

				// Aborting makes the pending Begin/End call throw, which routes the command into
				// HandleException.
				request.Abort();
			}
			catch (Exception e)
			{
				Log.Error(string.Format("{0}: Abort() exception", Request?.Tag), e);
			}
		}

		protected virtual bool OnHttpStarting()
		{
			return false;
		}

		protected abstract void OnHttpOk(bool fromCommandCache = false);
		protected abstract void OnHttpError(Exception e);

		protected virtual void OnHttpFinished()
		{
		}

		private void Start()
		{
			Interlocked.Increment(ref HttpCmdStats.RequestTotal);
			try
			{
				Actions.Add(CommandActionType.Start);

				_stopwatch = Stopwatch.StartNew();
				Response = new TResponse();

				// True means the subclass answered from its own data, so OnHttpOk runs with
				// fromCommandCache set and no network request is made.
				if (OnHttpStarting())
				{
					Log.InfoFormat(
						"{0}: OK ({1}, {2}ms) - on starting ({3})",
						Request.Tag,
						Request.HttpMethod,
						_stopwatch.ElapsedMilliseconds,
						Request.Url);
					OnHttpOk(true);
					OnHttpFinished_noexcept();
					_stopwatch = null;
					return;
				}

				// Network work leaves the caller's thread here; later steps run on thread-pool or
				// I/O callback threads.
				ThreadPool.QueueUserWorkItem(BeginGetRequestStream);
			}
			catch (Exception e)
			{
				HandleException(e);
			}
		}

		private void BeginGetRequestStream(object state)
		{
			try
			{
				Actions.Add(CommandActionType.BeginGetRequestStream);

				if (UseHttpCache)
				{
					// Only entries already saved to file are served; anything else falls through
					// to a real request.
					var cacheItem = HttpCache.Get(Request.Url);
					if (cacheItem != null && cacheItem.SavedToFile)
					{
						cacheItem.Read(Response);
						Log.InfoFormat(
							"{0}: OK ({1}, {2}ms) - from HTTP cache ({3})",
							Request.Tag,
							Request.HttpMethod,
							_stopwatch.ElapsedMilliseconds,
							Request.Url);
						OnHttpOk();
						OnHttpFinished_noexcept();
						_stopwatch = null;
						return;
					}
				}

				_httpWebRequest = Request.BuildWebRequest();
				_httpWebRequest.KeepAlive = true;
				_httpWebRequest.ContentType = "text/html";
				_httpWebRequest.Accept = "*/*";
				_httpWebRequest.Headers["Accept-Encoding"] = "gzip,deflate";

				// Failover headers are sent only when retries are possible. The first attempt
				// draws a fresh request id; later attempts reuse it and add retry-number. For
				// example, the second retry sends retry-number 2 with the first attempt's id.
				if (_failover.Retries > 0)
				{
					var thisReqRetryNumber = _retryNumber;
					if (thisReqRetryNumber == 0)
					{
						_requestId = _failover.GetNextRequestId();
					}
					else
					{
						_httpWebRequest.Headers.Add("retry-number", thisReqRetryNumber.ToString(CultureInfo.InvariantCulture));
					}
					_httpWebRequest.Headers.Add("request-id", _requestId);
				}

				var httpWebRequestServicePoint = _httpWebRequest.ServicePoint;
				httpWebRequestServicePoint.ConnectionLimit = 10;

				// A caller abort that arrived before the web request existed becomes a
				// RequestCanceled failure here, before the timer starts.
				if (ExplicitlyAborted)
				{
					throw new WebException("Expilicitly aborted", WebExceptionStatus.RequestCanceled);
				}

				// The timer covers the whole attempt, body upload and response read included, and
				// is stopped on success, failure or abort.
				StartTimeoutTimer();

				// Without a body the request goes straight to the response. With one,
				// ContentLength is set from the body length and the body is written in
				// EndGetRequestStream.
				if (Request.HttpBody == null)
				{
					_httpWebRequest.BeginGetResponse(EndGetResponse, null);
				}
				else
				{
					_httpWebRequest.ContentLength = Request.HttpBody.Length;
					_httpWebRequest.BeginGetRequestStream(EndGetRequestStream, null);
				}
			}
			catch (Exception e)
			{
				HandleException(e);
			}
		}

		private void EndGetRequestStream(IAsyncResult r)
		{
			try
			{
				Actions.Add(CommandActionType.EndGetRequestStream);

				var data = Request.HttpBody;
				using (var requestStream = _httpWebRequest.EndGetRequestStream(r))
				{
					requestStream.Write(data, 0, data.Length);
				}
                
				_httpWebRequest.BeginGetResponse(EndGetResponse, null);

				// Retries are counted only here, so a retried request without a body never reports
				// OnRetrySent.
				if (_retryNumber > 0)
				{
					_failover.OnRetrySent();
				}
			}
			catch (Exception e)
			{
				HandleException(e);
			}
		}

		private void EndGetResponse(IAsyncResult r)
		{
			Actions.Add(CommandActionType.EndGetResponse);

			try
			{
				HttpStatusCode code;
				string contentEncoding = null;
				string contentType = null;
				string characterSet = null;
				long contentLength = -1;
				MemoryStream data = null;
				StreamEncodingType streamEnc = StreamEncodingType.NoEncoding;

				using (var webResponse = (HttpWebResponse)_httpWebRequest.EndGetResponse(r))
				{
					code = webResponse.StatusCode;
					if (code == HttpStatusCode.OK)
					{
						contentEncoding = webResponse.ContentEncoding;
						contentType = webResponse.ContentType;
						characterSet = webResponse.CharacterSet;
						contentLength = webResponse.ContentLength;
						_httpResponseHeaders = webResponse.Headers;
						streamEnc = StreamUtils.GetEncodingType(contentEncoding);
						using (var stream = webResponse.GetResponseStream())
						{
							if (stream != null)
							{
								data = new MemoryStream();
								var buffer = new byte[BufferSize];
								while (true)
								{
									// _bytesRead accumulates over the read loop so a timeout can
									// tell that the body had started arriving.
									var bytesRead = stream.Read(buffer, 0, BufferSize);
									if (bytesRead == 0)
									{
										break;
									}
									_bytesRead += bytesRead;
									data.Write(buffer, 0, bytesRead);
								}
							}
						}
						// ContentLength is the header value, -1 when absent, not the count of
						// bytes actually read.
						Interlocked.Add(ref HttpCmdStats.ResponseLength, contentLength);
					}
					// The timer is stopped only after the whole body is buffered, so a slow body
					// still times out.
					StopTimer();
				}

				// Gzip and deflate are decompressed here; a truncated stream raises ZlibException,
				// which is turned into a retryable ReceiveFailure.
				if (data != null && streamEnc == StreamEncodingType.GZip)
				{
					data.Position = 0;
					using (var gZipStream = new GZipStream(data, CompressionMode.Decompress))
					{
						data = gZipStream.ReadFromStream();
					}
				}
				else if (data != null && string.Equals(contentEncoding, "deflate", StringComparison.OrdinalIgnoreCase))
				{
					data.Position = 0;
					using (var zlibStream = new ZlibStream(data, CompressionMode.Decompress))
					{
						data = zlibStream.ReadFromStream();
					}
				}
				
				// Response was replaced by a fresh TResponse in Start and before each retry, so no
				// data from a failed attempt remains.
				Response.InitHttpOnOk(code, contentType, characterSet, data);

				// Successful network results overwrite the cache entry for this URL and link it to
				// the response.
				if (UseHttpCache)
				{
					var cacheItem = HttpCache.Get(Request.Url);
					cacheItem.Write(Response);
					Response.HttpCacheItem = cacheItem;
				}

				Log.InfoFormat(
					"{0}: OK ({1}) - {2}ms, {3:0.##}KB ({4:0.##}KB as {5}{6})",
					Request.Tag,
					Request.HttpMethod,
					_stopwatch.ElapsedMilliseconds,
					contentLength / 1024.0,
					Response.HttpData.Length / 1024.0,
					!string.IsNullOrEmpty(contentEncoding) ? contentEncoding + " + " : string.Empty,
					contentType);
				
				OnHttpOk();
				OnHttpFinished_noexcept();
				
				// A success on a retry, with the command still executing, is logged and counted as
				// a restored result.
				if (RequestExecuting && _retryNumber > 0)
				{
					Log.WarnFormat(
						"{0}: Result was restored from cache. RequestId: {1}",
						Request?.Tag,
						_requestId);
					_failover.OnRequestResultRestored();
				}

				// With the request cleared, a later Abort finds nothing to cancel.
				_stopwatch = null;
				_httpWebRequest = null;
			}
			catch (Exception e)
			{
				HandleException(e);
			}
		}

		private void HandleTimeout()
		{
			// Runs on a timer thread; fields are copied into locals before the timer is stopped
			// and the abort starts.
			Actions.Add(CommandActionType.HandleTimeout);

			var request = Request;
			var stopwatch = _stopwatch;
			var readExtended = _bytesRead > 0;
			var retryNumber = _retryNumber;

			StopTimer();

			// Timeout statistics are recorded only for the first attempt; readExtended marks a
			// timeout after some response bytes had arrived.
			if (retryNumber == 0)
			{
				_failover.OnTimeout();
				if (readExtended)
				{
					_failover.OnTimeoutOnRead();
				}
			}

			Log.WarnFormat(
				"{0}: TIMEOUT ({1}ms, {2})",
				request?.Tag,
				stopwatch?.ElapsedMilliseconds ?? -1,
				request?.HttpMethod);

			// The retry-allowed abort makes the pending callback fail, and HandleException then
			// decides whether to retry.
			AbortRequest(true);
		}

		private void HandleException(Exception e)
		{
			// Counted for every failed attempt, including ones that are then retried.
			Interlocked.Increment(ref HttpCmdStats.RequestFailed);

			try
			{
				Actions.Add(CommandActionType.Exception);

				e = WrappException(e);

				StopTimer();

				LogException(e);

				if (CanRetry(e))
				{
					// Moves a timeout abort (3) back to executing. The returned old value decides
					// what follows: 2 (caller abort) sends nothing, while 1 (a failure without
					// abort) or 3 both retry.
					int state = Interlocked.CompareExchange(
						ref _state,
						RequestExecutingState,
						RequestExplicitlyAbortedTrySendRetryState);

					if (state != RequestExplicitlyAbortedState)
					{//отправим запрос только если он не отменен снаружи
						++_retryNumber;
						_bytesRead = 0;
						Response = new TResponse();
						// Retry n uses Timeouts[n]. CanRetry keeps n at most Retries, which is
						// Timeouts.Length - 1, so with three timeouts the retries use entries 1
						// and 2.
						Timeout = _failover.Timeouts[_retryNumber];
						Log.WarnFormat("{0}: RETRY EXECUTED {1}, ", Request?.Tag ?? "<none>", _retryNumber);

						// The retry restarts synchronously on the current thread and builds a new
						// web request carrying the same request-id.
						BeginGetRequestStream(null);
						return;
					}
				}

				var clientException = e as ClientLogicException;
				// A NoResponseInCache client error is reported to the failover as a result not
				// found.
				if (clientException != null && clientException.Code == ErrorCode.NoResponseInCache)
				{
					_failover.OnRequestResultNotFound();
				}
				if (Response != null)
				{
					Response.InitHttpOnError(e, _httpResponseHeaders, _bytesRead);
				}
			}
			catch (Exception exceptionException)
			{
				Log.Error(string.Format("{0}: DOUBLE EXCEPTION", Request?.Tag), exceptionException);
			}

			// The error and finish callbacks run outside the try, so they still run when handling
			// itself failed.
			OnHttpError_noexcept(e);
			OnHttpFinished_noexcept();

			_stopwatch = null;
			_httpWebRequest = null;
		}

		private Exception WrappException(Exception e)
		{
			// Mapped to RequestCanceled with an aborted-by-timeout message.
			if (e is ObjectDisposedException)
			{
				return new WebException("Aborted by timeout: " + e.Message, e, WebExceptionStatus.RequestCanceled, null);
			}

			if (e is ZlibException)
			{
				return new WebException("Response data readed not fully: " + e.Message, e, WebExceptionStatus.ReceiveFailure, null);
			}

			// JSON failures, including ones thrown from OnHttpOk, are treated like truncated data
			// and become ReceiveFailure.
			if (e is JsonException)
			{
				return new WebException("Response data readed not fully: " + e.Message, e, WebExceptionStatus.ReceiveFailure, null);
			}

			return e;
		}

		private bool CanRetry(Exception e)
		{
			// No retry once _retryNumber reaches Retries; with HttpFailoverDisabled (Retries 0)
			// this is always false.
			if (_failover.Retries <= _retryNumber)
			{
				return false;
			}

			return ConnectionErrorHandler.IsConnectionError(e);
		}

		private void LogException(Exception e)
		{
			// Caller aborts are not logged; timeout aborts (state 3) still are.
			if (ExplicitlyAborted)
			{
				return;
			}

			var text = string.Format(
				"{0}: ERROR, {1} - {2}\n{3}ms",
				Request.Tag,
				Request.HttpMethod,
				e.Message,
				_stopwatch.ElapsedMilliseconds);

			if (IsWarnException(e))
			{
				Log.Warn(text, e);
			}
			else
			{
				Log.Error(text, e);
			}
		}

		protected virtual bool IsWarnException(Exception e)
		{
			// Client logic errors, network-level failures and 500, 503 or 408 responses log as
			// warnings; other protocol errors such as 404, and all other exceptions, log as
			// errors.
			if (e is ClientLogicException)
			{
				return true;
			}

			var webEx = e as WebException;
			if (webEx != null)
			{
				switch (webEx.Status)
				{
					case WebExceptionStatus.NameResolutionFailure:
					case WebExceptionStatus.ConnectFailure:
					case WebExceptionStatus.ReceiveFailure:
					case WebExceptionStatus.SendFailure:
					case WebExceptionStatus.RequestCanceled:
					case WebExceptionStatus.ConnectionClosed:
						return true;
					case WebExceptionStatus.ProtocolError:
						var webResp = webEx.Response as HttpWebResponse;
						if (webResp != null)
						{
							var code = webResp.StatusCode;
							if (code == HttpStatusCode.InternalServerError ||
							    code == HttpStatusCode.ServiceUnavailable ||
							    code == HttpStatusCode.RequestTimeout)
							{
								return true;
							}
						}
						break;
				}
			}
			return false;
		}

		private void OnHttpError_noexcept(Exception e)
		{
			// Keeps an exception from a subclass handler from escaping into a thread-pool or I/O
			// callback.
			try
			{
				OnHttpError(e);
			}
			catch (Exception exceptionException)
			{
				Log.Error(string.Format("{0}: OnHttpError() exception", Request?.Tag), exceptionException);
			}
		}

		private void OnHttpFinished_noexcept()
		{
			try
			{
				OnHttpFinished();
			}
			catch (Exception exceptionException)
			{
				Log.Error(string.Format("{0}: OnHttpFinished() exception", Request?.Tag), exceptionException);
			}
		}

		private void StartTimeoutTimer()
		{
			// One-shot timer: fires once after Timeout milliseconds and never repeats.
			_timer = new Timer(o => HandleTimeout(), null, Timeout, TimeoutInifinite);
		}

		private void StopTimer()
		{
			var timer = _timer;
			if (timer != null)
			{
				// Locking on the timer instance with a second null check keeps two concurrent
				// stops of the same timer from disposing it twice.
				lock (timer)
				{
					if (_timer != null)
					{
						_timer.Dispose();
						_timer = null;
					}
				}
			}
		}
	}
}
