/*
 * Implements ILog for one named source. Each public call first checks its level, which needs both
 * the LogManager switch for that level and this logger's IsEnabled, and then hands off to a
 * private Impl method. Info, warning and error text is built by WrapMessage and sent to
 * AppModel.Advertising.LeaveBreadcrumb. Warnings and errors also carry the caller's stack, and
 * errors are also reported to Crittercism as handled exceptions. The Format overloads build their
 * string only after the level check passes.
 */
using System;
using System.Text;
using System.Threading;
using Assets.Dependencies.Advertising.Crittercism;
using Assets.Model.Base;
using JetBrains.Annotations;
using UnityEngine;


namespace Assets.Dependencies.Logging
{
    public class UnityLogger : ILog
    {
        public readonly string Name;

        public UnityLogger(string name)
        {
            Name = name;
            // New loggers start enabled, but whether a level is written still depends on the
            // matching LogManager switch.
            IsEnabled = true;
        }


        #region Properties

        public bool IsEnabled { get; set; }
        /// <summary>
        /// Both switches must be on: with LogManager.IsDebugEnabled true and IsEnabled false,
        /// nothing is logged at debug level.
        /// </summary>
        public bool IsDebugEnabled { get { return LogManager.IsDebugEnabled && IsEnabled; } }
        public bool IsInfoEnabled { get { return LogManager.IsInfoEnabled && IsEnabled; } }
        public bool IsWarnEnabled { get { return LogManager.IsWarnEnabled && IsEnabled; } }
        public bool IsErrorEnabled { get { return LogManager.IsErrorEnabled && IsEnabled; } }

        #endregion


        #region ILog

        #region Debug

        public void Debug(object message)
        {
            if (IsDebugEnabled)
            {
                DebugImpl( message );
            }
        }

        public void Debug(object message, Exception exception, [CanBeNull]UnityEngine.Object context = null)
        {
            if (IsDebugEnabled)
            {
                DebugImpl( message, exception, context );
            }
        }

        public void DebugFormat(string format, params object [] args)
        {
            if (IsDebugEnabled)
            {
                // string.Format runs only inside the check, so a disabled level does no formatting
                // work. A malformed format string throws FormatException from here.
                DebugImpl( string.Format( format, args ) );
            }
        }

        public void DebugFormat(string format, object arg0)
        {
            if (IsDebugEnabled)
            {
                DebugImpl( string.Format( format, arg0 ) );
            }
        }

        public void DebugFormat(string format, object arg0, object arg1)
        {
            if (IsDebugEnabled)
            {
                DebugImpl( string.Format( format, arg0, arg1 ) );
            }
        }

        public void DebugFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsDebugEnabled)
            {
                DebugImpl( string.Format( format, arg0, arg1, arg2 ) );
            }
        }

        public void DebugFormat(IFormatProvider provider, string format, params object [] args)
        {
            if (IsDebugEnabled)
            {
                DebugImpl( string.Format( provider, format, args ) );
            }
        }

        private void DebugImpl(object message)
        {
        }

        private void DebugImpl(object message, Exception exception, UnityEngine.Object context)
        {
        }
        
        #endregion
        #region Info

        public void Info(object message)
        {
            if (IsInfoEnabled)
            {
                InfoImpl( message );
            }
        }

        public void Info(object message, Exception exception, [CanBeNull]UnityEngine.Object context = null)
        {
            if (IsInfoEnabled)
            {
                InfoImpl( message, exception, context );
            }
        }

        public void InfoFormat(string format, params object [] args)
        {
            if (IsInfoEnabled)
            {
                InfoImpl( string.Format( format, args ) );
            }
        }

        public void InfoFormat(string format, object arg0)
        {
            if (IsInfoEnabled)
            {
                InfoImpl( string.Format( format, arg0 ) );
            }
        }

        public void InfoFormat(string format, object arg0, object arg1)
        {
            if (IsInfoEnabled)
            {
                InfoImpl( string.Format( format, arg0, arg1 ) );
            }
        }

        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsInfoEnabled)
            {
                InfoImpl( string.Format( format, arg0, arg1, arg2 ) );
            }
        }

        public void InfoFormat(IFormatProvider provider, string format, params object [] args)
        {
            if (IsInfoEnabled)
            {
                InfoImpl( string.Format( provider, format, args ) );
            }
        }

        private void InfoImpl(object message)
        {
            // Info passes false for callstack, so its breadcrumbs hold only the header, the
            // message and any exception.
            var text = WrapMessage( message, null, false );

            AppModel.Advertising.LeaveBreadcrumb(text);
        }

        private void InfoImpl(object message, Exception exception, UnityEngine.Object context)
        {
            var text = WrapMessage( message, exception, false );

            AppModel.Advertising.LeaveBreadcrumb(text);
        }
        
        #endregion
        #region Warn

        public void Warn(object message)
        {
            if (IsWarnEnabled)
            {
                WarnImpl( message );
            }
        }

        public void Warn(object message, Exception exception, [CanBeNull]UnityEngine.Object context = null)
        {
            if (IsWarnEnabled)
            {
                WarnImpl( message, exception, context );
            }
        }

        public void WarnFormat(string format, params object [] args)
        {
            if (IsWarnEnabled)
            {
                WarnImpl( string.Format( format, args ) );
            }
        }

        public void WarnFormat(string format, object arg0)
        {
            if (IsWarnEnabled)
            {
                WarnImpl( string.Format( format, arg0 ) );
            }
        }

        public void WarnFormat(string format, object arg0, object arg1)
        {
            if (IsWarnEnabled)
            {
                WarnImpl( string.Format( format, arg0, arg1 ) );
            }
        }

        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsWarnEnabled)
            {
                WarnImpl( string.Format( format, arg0, arg1, arg2 ) );
            }
        }

        public void WarnFormat(IFormatProvider provider, string format, params object [] args)
        {
            if (IsWarnEnabled)
            {
                WarnImpl( string.Format( provider, format, args ) );
            }
        }

        private void WarnImpl(object message)
        {
            // Warnings pass true, so the breadcrumb ends with the stack of the code that called
            // the logger.
            var text = WrapMessage( message, null, true );

            AppModel.Advertising.LeaveBreadcrumb(text);
        }

        private void WarnImpl(object message, Exception exception, UnityEngine.Object context)
        {
            var text = WrapMessage( message, exception, true );

            AppModel.Advertising.LeaveBreadcrumb(text);
        }
        
        #endregion
        #region Error

        public void Error(object message)
        {
            if (IsErrorEnabled)
            {
                ErrorImpl( message );
            }
        }

        public void Error(object message, Exception exception, [CanBeNull]UnityEngine.Object context = null)
        {
            if (IsErrorEnabled)
            {
                ErrorImpl( message, exception, context );
            }
        }

        public void ErrorFormat(string format, params object [] args)
        {
            if (IsErrorEnabled)
            {
                ErrorImpl( string.Format( format, args ) );
            }
        }

        public void ErrorFormat(string format, object arg0)
        {
            if (IsErrorEnabled)
            {
                ErrorImpl( string.Format( format, arg0 ) );
            }
        }

        public void ErrorFormat(string format, object arg0, object arg1)
        {
            if (IsErrorEnabled)
            {
                ErrorImpl( string.Format( format, arg0, arg1 ) );
            }
        }

        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsErrorEnabled)
            {
                ErrorImpl( string.Format( format, arg0, arg1, arg2 ) );
            }
        }

        public void ErrorFormat(IFormatProvider provider, string format, params object [] args)
        {
            if (IsErrorEnabled)
            {
                ErrorImpl( string.Format( provider, format, args ) );
            }
        }

        private void ErrorImpl(object message)
        {
            var text = WrapMessage( message, null, true );

            AppModel.Advertising.LeaveBreadcrumb(text);
            // With no real exception at hand, Crittercism gets one built from the first line of
            // the message.
            LogToCrittercism( MessageException.Make( message ) );
        }

        private void ErrorImpl(object message, Exception exception, UnityEngine.Object context)
        {
            var text = WrapMessage( message, exception, true );

            AppModel.Advertising.LeaveBreadcrumb(text);
            // A supplied exception is reported as it is; one is built from the message only when
            // it is null.
            LogToCrittercism( exception ?? MessageException.Make( message ) );
        }

        private static void LogToCrittercism (Exception exception)
        {
            // When AppModel.MainThread.IsCurrentUnsafe is true, the report is made at once.
            // Otherwise it is handed to DispatchOrEnqueue under the "Crittercism" key.
            if (AppModel.MainThread.IsCurrentUnsafe)
            {
                Crittercism.LogHandledException( exception );
            }
            else
            {
                AppModel.MainThread.DispatchOrEnqueue( "Crittercism", () =>
                    {
                        Crittercism.LogHandledException( exception );
                    });
            }
        }
        #endregion
        #endregion

        #region Misc

        /// <summary>
        /// Wraps a log message as an exception so that errors with only a message can still go
        /// through LogHandledException.
        /// </summary>
        private class MessageException : Exception
        {
            private MessageException(string message) : base( message )
            {
            }

            private static readonly char[] NewLine = { '\r', '\n' };

            public static MessageException Make (object message)
            {
                string text;
                // A null message gives an empty exception message instead of failing.
                if (message == null)
                {
                    text = string.Empty;
                }
                else
                {
                    text = message.ToString();
                    // Only the text before the first CR or LF is kept, so "Load failed\nretry 3"
                    // becomes "Load failed".
                    var newLine = text.IndexOfAny( NewLine );
                    if (newLine >= 0)
                    {
                        text = text.Substring( 0, newLine );
                    }
                }

                return new MessageException( text );
            }
        }

        /// <summary>
        /// Builds a header "HH:mm:ss.fff (thread id, f.frame) - [Name]" and then the message. The
        /// exception and the call stack follow when present, each after a blank line.
        /// </summary>
        private string WrapMessage (object message, Exception ex, bool callstack)
        {
            var sb = new StringBuilder();

            var isUnityThread = AppModel.MainThread.IsCurrentSafe;
            var threadId = Thread.CurrentThread.ManagedThreadId;

            sb.Append(DateTime.Now.ToString("HH:mm:ss.fff")).Append(" (").Append( threadId );
            // Time.frameCount is read only when the thread check passes; when it fails the header
            // reads like "(5) - [Name]", with no frame.
            if (isUnityThread)
            {
                sb.Append( ", f." ).Append( Time.frameCount );
            }
            sb.Append( ") - [" ).Append( Name ).AppendLine("]");
            sb.AppendLine( message == null ? string.Empty : message.ToString() );
            if (ex != null)
            {
                sb.AppendLine().AppendLine( ex.ToString() );
            }
            if (callstack)
            {
                // Skipping three frames drops WrapMessage, the Impl method and the public logging
                // method, so the trace starts at the code that called the logger.
                sb.AppendLine().AppendLine("Logged" ).AppendLine( new System.Diagnostics.StackTrace( 3, true ).ToString() );
            }

            return sb.ToString();
        }

        #endregion
    }
}
