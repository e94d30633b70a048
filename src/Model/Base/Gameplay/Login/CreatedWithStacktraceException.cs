/*
 * Exception that records the call stack when it is constructed rather than when it is thrown.
 * StackTrace therefore shows where it was created, even if it is never thrown.
 */
using System;

namespace Assets.Model.Base.Gameplay.Login
{
    public class CreatedWithStacktraceException : Exception
    {
        private readonly string _stackTrace;
        public CreatedWithStacktraceException()
        {
            _stackTrace = Environment.StackTrace;
        }
        public CreatedWithStacktraceException(string message) : base(message)
        {
            _stackTrace = Environment.StackTrace;
        }
        public CreatedWithStacktraceException(string message, Exception innerException) : base(message, innerException)
        {
            _stackTrace = Environment.StackTrace;
        }
        /// <summary>
        /// Returns the captured string in place of the base trace; it includes the constructor's
        /// own frames.
        /// </summary>
        public override string StackTrace
        {
            get { return _stackTrace; }
        }
    }
}
