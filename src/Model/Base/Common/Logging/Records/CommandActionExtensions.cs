/*
 * Serializable records that describe a failed network command for the logs, stored under short
 * JSON keys. LogRecordNetworkError gathers the active commands, the failing command's result,
 * connectivity test results, the device network state and the unreachable window. LogCommandResult
 * flattens a request, its response and an optional exception into plain strings and numbers.
 * CommandAction timestamps each step of a command, and LogTestResult records one reachability
 * probe. Exception type and message are always kept, but a stack trace is stored only when the log
 * service settings exist and enable stack traces.
 */
using System;
using System.Collections.Generic;
using Assets.Dependencies.Helpers;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Common.Logging.Records
{
	public class LogRecordNetworkError
	{
		// commands
		[JsonAttribute("a")]
		public string[] ActiveGameCommands;
		[JsonAttribute("c")]
		public LogCommandResult Command;

		// tests
		[JsonAttribute("t")]
		public List<LogTestResult> Tests;

		// device network state
		[JsonAttribute("d")]
		public NetworkState? DeviceNetworkState;

		[JsonAttribute("k")]
		public DateTime? UnreachableStartTime;
		[JsonAttribute("l")]
		public DateTime? UnreachableEndTime;
	}

	public class LogCommandResult
	{
		[JsonAttribute("a")]
		public List<CommandAction> Actions;
		[JsonAttribute("r")]
		public List<string> ResponseHeaders;
		[JsonAttribute("b")]
		public long BytesRead;
		[JsonAttribute("e")]
		public string ExceptionType;
		[JsonAttribute("s")]
		public string ExceptionMessage;
		[JsonAttribute("k")]
		public string ExceptionStackTrace;
		[JsonAttribute("m")]
		public string CommandServerMethod;
		[JsonAttribute("l")]
		public long RequestLength;
		[JsonAttribute("i")]
		public string Url;

		/// <summary>
		/// Request and response are dereferenced without checks, so both must be non-null; only the
		/// exception may be null. Each header becomes one "Key: v1, v2" string, so Content-Type
		/// with the single value text/html yields "Content-Type: text/html". Headers with no values
		/// are dropped.
		/// </summary>
		public LogCommandResult(GameRequest request, GameResponse response, List<CommandAction> actions, Exception e)
		{
			Url = request.Url;
			Actions = actions;
			CommandServerMethod = request.ServerMethod;
			BytesRead = response.BytesRead;

			if (response.HttpHeaders != null)
			{
				ResponseHeaders = new List<string>();
				for (int i = 0; i < response.HttpHeaders.Count; i++)
				{
					string key = response.HttpHeaders.GetKey(i);
					string[] values = response.HttpHeaders.GetValues(key);
					if (values != null && values.Length > 0)
					{
						ResponseHeaders.Add(string.Format("{0}: {1}", key, string.Join(", ", values)));
					}
				}
			}

			// With no body, RequestLength keeps its default of 0.
			if (request.HttpBody != null)
			{
				RequestLength = request.HttpBody.Length;
			}

			if (e != null)
			{
				ExceptionType = e.GetType().FullName;
				ExceptionMessage = e.Message;
				// Without log service settings, or with stack traces turned off,
				// ExceptionStackTrace stays null.
				if (AppModel.Settings.LogService != null &&
					AppModel.Settings.LogService.StackTraceEnabled)
				{
					ExceptionStackTrace = e.StackTrace;
				}
			}
		}
	}

	public class CommandAction
	{
		[JsonAttribute("t")]
		public DateTime Time;
		[JsonAttribute("a")]
		public CommandActionType Type;
		[JsonAttribute("e")]
		public string ExceptionType;
		[JsonAttribute("s")]
		public string ExceptionMessage;
		[JsonAttribute("k")]
		public string ExceptionStackTrace;

		public CommandAction(CommandActionType type, Exception e)
		{
			// The server clock is used while the app model is active; before that the device UTC
			// clock stands in, so times from the two sources may not line up.
			Time = AppModel.IsActive ? AppModel.ServerTime.UtcNow : DateTime.UtcNow;
			Type = type;
			if (e != null)
			{
				ExceptionType = e.GetType().FullName;
				ExceptionMessage = e.Message;
				if (AppModel.Settings.LogService != null &&
					AppModel.Settings.LogService.StackTraceEnabled)
				{
					ExceptionStackTrace = e.StackTrace;
				}
			}
		}
	}

	public static class CommandActionExtensions
	{
		/// <summary>
		/// The different argument list keeps this extension apart from List.Add. Callers can write
		/// actions.Add(type) or actions.Add(type, e) to append a step stamped with the current
		/// time.
		/// </summary>
		public static void Add(this List<CommandAction> actions, CommandActionType type, Exception e = null)
		{
			actions.Add(new CommandAction(type, e));
		}
	}

	public class LogTestResult
	{
		[JsonAttribute("e")]
		public string ExceptionType;
		[JsonAttribute("s")]
		public string ExceptionMessage;
		[JsonAttribute("k")]
		public string ExceptionStackTrace;
		[JsonAttribute("b")]
		public bool IsAvailable;
		[JsonAttribute("l")]
		public long ResponseLength;
		[JsonAttribute("i")]
		public string Url;

		/// <summary>
		/// This constructor records a successful probe, so IsAvailable is true and the exception
		/// fields stay null.
		/// </summary>
		public LogTestResult(string url, long responseLength)
		{
			IsAvailable = true;
			ResponseLength = responseLength;
			Url = url;
		}
		
		/// <summary>
		/// Chains to the success constructor and then sets IsAvailable to false. A null exception
		/// still marks the probe unavailable, just with no error details.
		/// </summary>
		public LogTestResult(string url, long responseLength, Exception e) : this(url, responseLength)
		{
			IsAvailable = false;
			if (e != null)
			{
				ExceptionType = e.GetType().FullName;
				ExceptionMessage = e.Message;
				if (AppModel.Settings.LogService != null &&
					AppModel.Settings.LogService.StackTraceEnabled)
				{
					ExceptionStackTrace = e.StackTrace;
				}
			}
		}
	}
}
