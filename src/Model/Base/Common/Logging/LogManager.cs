/*
 * Routes named logging calls through two layers of switches, turns enabled Info, Warn and Error
 * messages into breadcrumbs, and also sends errors as handled-exception reports. LogManager keeps
 * one cached UnityLogger per name, guarded by a lock. Its static level flags are read by every
 * logger on each call, so changing them affects loggers that already exist. UnityLogger checks the
 * global flag and its own flag, formats text only when the level is on, and builds a header with
 * time, thread and frame. For Warn and Error it also appends the caller's stack. Error reports go
 * to Crittercism inline or through AppModel.MainThread.
 */
using System.Diagnostics;
using System.Text;
using System.Threading;
using Assets.Dependencies.Advertising.Crittercism;
using Json;
using UnityEngine;

namespace Assets.Model.Base.Common.Logging
{
	public static class LogManager
	{
		/// <summary>
		/// Guards Loggers, because a Dictionary is not safe for concurrent writes and loggers may
		/// be requested from any thread.
		/// </summary>
		private static readonly object Lock = new object();

		/// <summary>
		/// Keyed by logger name. Returning the same instance for a name is what makes a per-name
		/// switch set through Enable(name, ...) persist.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<string, UnityLogger> Loggers = new System.Collections.Generic.Dictionary<string, UnityLogger>();

		static LogManager()
		{
			// Static bools start false, so without this call every level would stay off until
			// something enabled it.
			Enable();

			// redirect Json logger to just Error
			ILog log = LogManager.GetLogger(typeof (JsonMain));
			// JSON warnings take the Error path, so while errors are enabled each one leaves a
			// breadcrumb with a stack and files a handled-exception report.
			JsonMain.WarningOccured = log.Error;
		}

		/// <summary>
		/// Global level switches, checked by every UnityLogger on every call together with that
		/// logger's own IsEnabled.
		/// </summary>
		public static bool IsDebugEnabled { get; set; }
		public static bool IsInfoEnabled { get; set; }
		public static bool IsWarnEnabled { get; set; }
		public static bool IsErrorEnabled { get; set; }

		public static ILog GetLogger(System.Type type)
		{
			// Uses Type.Name without the namespace, so two types with the same simple name share
			// one logger and one switch.
			return GetLoggerImpl(type.Name);
		}

		public static ILog GetLogger(string name)
		{
			return GetLoggerImpl(name);
		}

		private static UnityLogger GetLoggerImpl(string name)
		{
			lock (Lock)
			{
				UnityLogger logger;
				// Lookup and insert both happen under the lock, so two threads asking for a new
				// name at once cannot create two instances or make Add throw on a duplicate key.
				if (!Loggers.TryGetValue(name, out logger))
				{
					Loggers.Add(name, logger = new UnityLogger(name));
				}
				return logger;
			}
		}

		/// <summary>
		/// Sets all four global levels to the same value.
		/// </summary>
		public static void Enable(bool enable)
		{
			IsDebugEnabled = enable;
			IsInfoEnabled = enable;
			IsWarnEnabled = enable;
			IsErrorEnabled = enable;
		}

		public static void Enable()
		{
			Enable(true);
		}

		public static void Disable()
		{
			Enable(false);
		}

		public static void Enable(string name, bool enable)
		{
			// Goes through GetLoggerImpl, so a name disabled before anyone requests it is created
			// now. A later GetLogger call returns this same disabled instance.
			var logger = GetLoggerImpl(name);
			logger.IsEnabled = enable;
		}

		public static void Enable(string name)
		{
			Enable(name, true);
		}

		public static void Disable(string name)
		{
			Enable(name, false);
		}

		public static void Enable(bool enable, params string[] names)
		{
			// An empty names array changes nothing.
			foreach (var n in names)
			{
				Enable(n, enable);
			}
		}

		public static void Enable(params string[] names)
		{
			foreach (var n in names)
			{
				Enable(n, true);
			}
		}

		public static void Disable(params string[] names)
		{
			foreach (var n in names)
			{
				Disable(n);
			}
		}
	}

	/// <summary>
	/// A single named logger whose level checks combine the global LogManager flags with its own
	/// IsEnabled.
	/// </summary>
	public class UnityLogger : ILog
	{
		public readonly string Name;

		public UnityLogger(string name)
		{
			Name = name;
			// New loggers start enabled, so only the global flags gate them until Enable(name,
			// false) is called.
			IsEnabled = true;
		}

		public bool IsEnabled { get; set; }
		/// <summary>
		/// Both flags must be true. For example, with LogManager.IsDebugEnabled true but this
		/// logger disabled, the result is false.
		/// </summary>
		public bool IsDebugEnabled { get { return LogManager.IsDebugEnabled && IsEnabled; } }
		public bool IsInfoEnabled { get { return LogManager.IsInfoEnabled && IsEnabled; } }
		public bool IsWarnEnabled { get { return LogManager.IsWarnEnabled && IsEnabled; } }
		public bool IsErrorEnabled { get { return LogManager.IsErrorEnabled && IsEnabled; } }

		//Debug
		public void Debug(object message)
		{
            if (IsDebugEnabled)
            {
                DebugImpl(message);
            }
        }

        public void Debug(object message, System.Exception exception, Object context = null)
		{
            if (IsDebugEnabled)
            {
                DebugImpl(message, exception, context);
            }
        }

        public void DebugFormat(string format, params object[] args)
		{
            if (IsDebugEnabled)
            {
                // string.Format runs only inside the check, so a disabled level costs no
                // formatting, and a bad format string throws FormatException only when the level
                // is on.
                DebugImpl(string.Format(format, args));
            }
        }

        public void DebugFormat(string format, object arg0)
        {
            if (IsDebugEnabled)
            {
                DebugImpl(string.Format(format, arg0));
            }
        }

        public void DebugFormat(string format, object arg0, object arg1)
        {
            if (IsDebugEnabled)
            {
                DebugImpl(string.Format(format, arg0, arg1));
            }
        }

        public void DebugFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsDebugEnabled)
            {
                DebugImpl(string.Format(format, arg0, arg1, arg2));
            }
        }

        public void DebugFormat(System.IFormatProvider provider, string format, params object[] args)
        {
            if (IsDebugEnabled)
            {
                DebugImpl(string.Format(provider, format, args));
            }
        }

        private void DebugImpl(object message)
        {
		}

        private void DebugImpl(object message, System.Exception exception, Object context)
        {
        }

		//Info
		public void Info(object message)
        {
            if (IsInfoEnabled)
            {
                InfoImpl(message);
            }
        }

        public void Info(object message, System.Exception exception, Object context = null)
        {
            if (IsInfoEnabled)
            {
                InfoImpl(message, exception, context);
            }
        }

        public void InfoFormat(string format, params object[] args)
        {
            if (IsInfoEnabled)
            {
                InfoImpl(string.Format(format, args));
            }
        }

        public void InfoFormat(string format, object arg0)
        {
            if (IsInfoEnabled)
            {
                InfoImpl(string.Format(format, arg0));
            }
        }

        public void InfoFormat(string format, object arg0, object arg1)
        {
            if (IsInfoEnabled)
            {
                InfoImpl(string.Format(format, arg0, arg1));
            }
        }

        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsInfoEnabled)
            {
                InfoImpl(string.Format(format, arg0, arg1, arg2));
            }
        }

        public void InfoFormat(System.IFormatProvider provider, string format, params object[] args)
        {
            if (IsInfoEnabled)
            {
                InfoImpl(string.Format(provider, format, args));
            }
        }

        private void InfoImpl(object message)
        {
            // Info passes callstack false, so the breadcrumb has only the header, the text and any
            // exception.
            string text = WrapMessage(message, null, false);
			AppModel.Advertising.LeaveBreadcrumb(text);
        }

        private void InfoImpl(object message, System.Exception exception, Object context)
        {
            string text = WrapMessage(message, exception, false);
            AppModel.Advertising.LeaveBreadcrumb(text);
        }

		//Warning
		public void Warn(object message)
        {
            if (IsWarnEnabled)
            {
                WarnImpl(message);
            }
        }

        public void Warn(object message, System.Exception exception, Object context = null)
        {
            if (IsWarnEnabled)
            {
                WarnImpl(message, exception, context);
            }
        }

        public void WarnFormat(string format, params object[] args)
        {
            if (IsWarnEnabled)
            {
                WarnImpl(string.Format(format, args));
            }
        }

        public void WarnFormat(string format, object arg0)
        {
            if (IsWarnEnabled)
            {
                WarnImpl(string.Format(format, arg0));
            }
        }

        public void WarnFormat(string format, object arg0, object arg1)
        {
            if (IsWarnEnabled)
            {
                WarnImpl(string.Format(format, arg0, arg1));
            }
        }

        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsWarnEnabled)
            {
                WarnImpl(string.Format(format, arg0, arg1, arg2));
            }
        }

        public void WarnFormat(System.IFormatProvider provider, string format, params object[] args)
        {
            if (IsWarnEnabled)
            {
                WarnImpl(string.Format(provider, format, args));
            }
        }

        private void WarnImpl(object message)
        {
            // Warn adds the caller's stack to the breadcrumb but files no exception report.
            string text = WrapMessage(message, null, true);
			AppModel.Advertising.LeaveBreadcrumb(text);
        }

        private void WarnImpl(object message, System.Exception exception, Object context)
        {
            string text = WrapMessage(message, exception, true);
			AppModel.Advertising.LeaveBreadcrumb(text);
        }
		
		//Error
		public void Error(object message)
        {
            if (IsErrorEnabled)
            {
                ErrorImpl(message);
            }
        }

        public void Error(object message, System.Exception exception, Object context = null)
        {
            if (IsErrorEnabled)
            {
                ErrorImpl(message, exception, context);
            }
        }

        public void ErrorFormat(string format, params object[] args)
        {
            if (IsErrorEnabled)
            {
                ErrorImpl(string.Format(format, args));
            }
        }

        public void ErrorFormat(string format, object arg0)
        {
            if (IsErrorEnabled)
            {
                ErrorImpl(string.Format(format, arg0));
            }
        }

        public void ErrorFormat(string format, object arg0, object arg1)
        {
            if (IsErrorEnabled)
            {
                ErrorImpl(string.Format(format, arg0, arg1));
            }
        }

        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsErrorEnabled)
            {
                ErrorImpl(string.Format(format, arg0, arg1, arg2));
            }
        }

        public void ErrorFormat(System.IFormatProvider provider, string format, params object[] args)
        {
            if (IsErrorEnabled)
            {
                ErrorImpl(string.Format(provider, format, args));
            }
        }

        private void ErrorImpl(object message)
        {
            string text = WrapMessage(message, null, true);
			AppModel.Advertising.LeaveBreadcrumb(text);

			// Without an exception, the report is a MessageException carrying only the first line
			// of the message.
			LogToCrittercism(MessageException.Make(message));
		}

		private void ErrorImpl(object message, System.Exception exception, Object context)
		{
			string text = WrapMessage(message, exception, true);
			AppModel.Advertising.LeaveBreadcrumb(text);

			// A supplied exception is reported as is. Only a null exception falls back to the
			// first line of the message.
			LogToCrittercism(exception ?? MessageException.Make(message));
		}

		private static void LogToCrittercism(System.Exception exception)
		{
			// When IsCurrentUnsafe is true, the report is made inline on the current thread.
			// Otherwise it is handed to DispatchOrEnqueue under the tag "Crittercism".
			if (AppModel.MainThread.IsCurrentUnsafe)
			{
				Crittercism.LogHandledException(exception);
			}
			else
			{
				AppModel.MainThread.DispatchOrEnqueue("Crittercism", () => Crittercism.LogHandledException(exception));
			}
		}
		
		private string WrapMessage(object message, System.Exception ex, bool callstack)
		{
			StringBuilder sb = new StringBuilder();

			bool isMainThread = AppModel.MainThread.IsCurrentSafe;
			int tid = Thread.CurrentThread.ManagedThreadId;

			// The header reads like "14:05:09.123 (1, f.842) - [Shop]" when isMainThread is true,
			// and "14:05:09.123 (7) - [Shop]" otherwise.
			sb .Append(System.DateTime.Now.ToString("HH:mm:ss.fff"))
				.Append(" (").Append(tid);
			if (isMainThread)
			{
				sb.Append(", f.").Append(Time.frameCount);
			}
			sb.Append(") - [").Append(Name).AppendLine("]");

			// message must be non-null, because ToString is called on it directly.
			sb.AppendLine(message.ToString());
			if (ex != null) // сюда же добавим доп инфу из ex, если есть
			{
				sb.AppendLine().AppendLine(ex.ToString());
			}

			if (callstack)
			{
				// Skipping three frames drops WrapMessage, the Impl method and the public Warn,
				// Error or *Format method, so the trace starts at the code that logged.
				sb.AppendLine().AppendLine("Logged")
					.AppendLine(new StackTrace(3, true).ToString());
			}

			return sb.ToString();
		}

		/// <summary>
		/// Wraps a text message as an exception so that messages logged without an exception can
		/// still be filed as handled exceptions.
		/// </summary>
		private class MessageException : System.Exception
		{
			private MessageException(string message) : base(message) {}

			private static readonly char[] NewLine = { '\r', '\n' };

			public static MessageException Make(object message)
			{
				string msg;
				if (message == null)
				{
					// A null message produces an exception with an empty message.
					msg = string.Empty;
				}
				else
				{
					msg = message.ToString();
					// Cuts at the first CR or LF. For example, "Save failed\r\nid=7" becomes "Save
					// failed".
					int n = msg.IndexOfAny(NewLine);
					if (n >= 0)
					{
						msg = msg.Substring(0, n);
					}
				}
				return new MessageException(msg);
			}
		}
	}
}
