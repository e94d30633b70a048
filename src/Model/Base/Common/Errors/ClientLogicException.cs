/*
 * An exception that can carry an ErrorCode next to its message. The overloads that take a format
 * string build the message with string.Format and then chain to the message-and-inner
 * constructors. The overloads without a code leave Code at its default value.
 */
using System;

namespace Assets.Model.Base.Common.Errors
{
    public class ClientLogicException : Exception
    {
        /// <summary>
        /// A public field, so it stays assignable after construction. It keeps its default unless a
        /// code-taking constructor set it.
        /// </summary>
        public ErrorCode Code;

        public ClientLogicException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public ClientLogicException(string message)
            : this(message, (Exception)null)
        {
        }

        /// <summary>
        /// A malformed format string or a missing argument throws FormatException from
        /// string.Format before the base exception is built.
        /// </summary>
        public ClientLogicException(string format, object arg0)
            : this(string.Format(format, arg0))
        {
        }

        public ClientLogicException(string format, object arg0, object arg1)
            : this(string.Format(format, arg0, arg1))
        {
        }

        public ClientLogicException(string format, params object[] args)
            : this(string.Format(format, args))
        {
        }

        public ClientLogicException(ErrorCode code, string message, Exception inner)
            : base(message, inner)
        {
            Code = code;
        }

        public ClientLogicException(ErrorCode code, string message)
            : this(code, message, (Exception)null)
        {
        }

        public ClientLogicException(ErrorCode code, string format, object arg0)
            : this(code, string.Format(format, arg0))
        {
        }

        public ClientLogicException(ErrorCode code, string format, object arg0, object arg1)
            : this(code, string.Format(format, arg0, arg1))
        {
        }

        public ClientLogicException(ErrorCode code, string format, params object[] args)
            : this(code, string.Format(format, args))
        {
        }
    }
}
