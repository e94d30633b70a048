/*
 * Error payload for server faults and local failures. Code and Message travel as JSON; the
 * exception and log result are marked JsonSkip and stay on the client.
 */
using System;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Common.Logging.Records;
using Json;

namespace Assets.Model.Base.Network.GameServer.Dto
{
    public class FaultDto
    {
        [Json("c")] public int Code;
        [Json("m")] public string Message;

        [JsonSkip] public Exception Exception;
        [JsonSkip] public LogCommandResult LogResult;

        public FaultDto() { }

        public FaultDto(Exception e)
        {
            var clientLogicException = e as ClientLogicException;
            if (clientLogicException != null)
            {
                // Only a ClientLogicException supplies a code; any other exception leaves Code at
                // 0.
                Code = (int)clientLogicException.Code;
            }

            Exception = e;
            Message = e.Message;
        }

        public FaultDto(LogCommandResult logResult, Exception e)
            : this(e)
        {
            LogResult = logResult;
        }

        /// <summary>
        /// Plain cast: a code with no matching ErrorCode member still converts, as an unnamed enum
        /// value.
        /// </summary>
        public ErrorCode ErrorCode => (ErrorCode) Code;

        public override string ToString()
        {
            // Type name and stack trace are appended only when an exception is attached.
            return Exception != null
                ? $"Code {Code}: {Message}\n{Exception.GetType().FullName}\n{Exception.StackTrace}"
                : $"Code {Code}: {Message}";
        }
    }
}
