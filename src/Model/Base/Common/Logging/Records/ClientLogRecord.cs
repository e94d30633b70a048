/*
 * A single client log entry, mapped to short JSON keys, that holds either a network-error payload
 * or a text message. The factory methods fill in only the payload. LogServiceManager adds the
 * time, the ids and the user details when the record is logged.
 */
using System;
using System.Collections.Generic;
using Assets.Dependencies.Helpers;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Common.Logging.Records
{
    public class ClientLogRecord
    {
        [Json("i")]
        public string Id;
        [Json("t")]
        public DateTime Time;
        /// <summary>
        /// Nullable because records written while the model is inactive get no user id.
        /// </summary>
        [Json("u")]
        public long? UserId;
        [Json("s")]
        public string UserSocialId;

        [Json("ne")]
        public LogRecordNetworkError NetworkError;
        [Json("ms")]
        public LogRecordMessage Message;

        /// <summary>
        /// Start and end records each carry one time, so a full outage shows up as two separate
        /// records.
        /// </summary>
        public static ClientLogRecord FromNetworkErrorEnd(DateTime endTime)
        {
            return new ClientLogRecord
            {
                NetworkError = new LogRecordNetworkError
                {
                    UnreachableEndTime = endTime
                }
            };
        }

        public static ClientLogRecord FromNetworkErrorStart(DateTime startTime)
        {
            return new ClientLogRecord
            {
                NetworkError = new LogRecordNetworkError
                {
                    UnreachableStartTime = startTime
                }
            };
        }

        public static ClientLogRecord FromNetworkError(NetworkState state, LogCommandResult command, List<LogTestResult> tests)
        {
            return new ClientLogRecord
            {
                NetworkError = new LogRecordNetworkError
                {
                    ActiveGameCommands = GameCmdCoordinator.GetRunningCommands(),
                    DeviceNetworkState = state,
                    Command = command,
                    Tests = tests
                }
            };
        }

        public static ClientLogRecord FromMessage(string message)
        {
            return new ClientLogRecord
            {
                Message = new LogRecordMessage
                {
                    Message = message
                }
            };
        }
    }
}
