/*
 * Code depends on this logging contract rather than on a concrete logger. An implementation must
 * supply all twenty-four members, six per level. Every level has the same shape, so a caller can
 * change severity by changing only the method name.
 */
using System;
using JetBrains.Annotations;

namespace Assets.Dependencies.Logging
{
    /// <summary>
    /// A named logger handed out by LogManager; the four levels each take a plain message, a
    /// message with an exception and a context object, or a format with its arguments.
    /// </summary>
    public interface ILog
    {
        void Debug(object message);
        /// <summary>
        /// The context is optional and marked CanBeNull, so implementations must accept a missing
        /// UnityEngine.Object. The exception argument has no such annotation.
        /// </summary>
        void Debug(object message, Exception exception, [CanBeNull]UnityEngine.Object context = null);
        void DebugFormat(string format, params object[] args);
        /// <summary>
        /// When a call passes one to three format arguments, C# overload resolution prefers these
        /// fixed overloads to the params form, so such calls build no argument array.
        /// </summary>
        void DebugFormat(string format, object arg0);
        void DebugFormat(string format, object arg0, object arg1);
        void DebugFormat(string format, object arg0, object arg1, object arg2);

        void Info(object message);
        void Info(object message, Exception exception, [CanBeNull]UnityEngine.Object context = null);
        void InfoFormat(string format, params object[] args);
        void InfoFormat(string format, object arg0);
        void InfoFormat(string format, object arg0, object arg1);
        void InfoFormat(string format, object arg0, object arg1, object arg2);

        void Warn(object message);
        void Warn(object message, Exception exception, [CanBeNull]UnityEngine.Object context = null);
        void WarnFormat(string format, params object[] args);
        void WarnFormat(string format, object arg0);
        void WarnFormat(string format, object arg0, object arg1);
        void WarnFormat(string format, object arg0, object arg1, object arg2);

        void Error(object message);
        void Error(object message, Exception exception, [CanBeNull]UnityEngine.Object context = null);
        void ErrorFormat(string format, params object[] args);
        void ErrorFormat(string format, object arg0);
        void ErrorFormat(string format, object arg0, object arg1);
        void ErrorFormat(string format, object arg0, object arg1, object arg2);
    }
}
