/*
 * Diagnoses a network failure by running an HTTP test call for each configured URL, plus a device
 * network-state query, all at once. Each command removes itself from the pending list when it
 * finishes. The last one to finish writes a single network-error record that holds the failed
 * command's result, the device state and all test results. The command then reports OK.
 */
using System.Collections.Generic;
using Assets.Dependencies.Helpers;
using Assets.Model.Base.Common.Logging.Records;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.HttpServer;

namespace Assets.Model.Base.Common.Logging.NetworkErrors
{
    public class LogNetworkErrorCmd : WrapperCmd
    {
        private readonly List<IHttpCmd> _testCommands;
        private NetworkState _networkState;
        private readonly LogCommandResult _commandResult;
        /// <summary>
        /// Success and failure handlers both add to this list, under _syncObject because commands
        /// may finish on other threads.
        /// </summary>
        private readonly List<LogTestResult> _testResults;

        private readonly object _syncObject = new object();

        public LogNetworkErrorCmd(LogCommandResult result)
            : base("LogNetwork")
        {
            _commandResult = result;
            _testCommands = new List<IHttpCmd>();
            _testResults = new List<LogTestResult>();
        }

        public override void Execute()
        {
            Notifier.OnStarting();

            AddTestCommands();
            AddGetStateCommand();

            // Loops over a copy because finish handlers remove commands from the list, possibly
            // while this loop is running; every command is added before any starts, so the count
            // cannot reach zero early.
            foreach (var cmd in _testCommands.ToArray())
            {
                cmd.Execute();
            }
        }

        private void AddGetStateCommand()
        {
            var getStateCmd = new GetNetworkStateCmd()
                .IfOk(cmd =>
                {
                    // Read later in FinishCommand; it stays at its default if the state query
                    // never reports OK.
                    _networkState = cmd.Dto;
                })
                .IfFinished(IfFinished);
            _testCommands.Add(getStateCmd);
        }

        private void AddTestCommands()
        {
            var logSettings = AppModel.Settings.LogService;
            // With no test URLs configured, only the network-state query runs.
            if (logSettings == null || logSettings.NetworkTestUrls == null)
                return;

            foreach (var url in logSettings.NetworkTestUrls)
            {
                var testCmd = new TestCallCmd(url)
                    .IfOk(cmd =>
                    {
                        lock (_syncObject)
                        {
                            _testResults.Add(cmd.Result);
                        }
                    })
                    .IfError(cmd =>
                    {
                        lock (_syncObject)
                        {
                            _testResults.Add(cmd.Result);
                        }
                    })
                    .IfFinished(IfFinished);
                _testCommands.Add(testCmd);
            }
        }

        /// <summary>
        /// Shared finish handler: whichever command empties the list calls FinishCommand, outside
        /// the lock, exactly once.
        /// </summary>
        private void IfFinished(IHttpCmd cmd)
        {
            lock (_syncObject)
            {
                _testCommands.Remove(cmd);

                if (_testCommands.Count != 0)
                    return;
            }

            FinishCommand();
        }

        private void FinishCommand()
        {
            AppModel.LogService.LogRecord(
                ClientLogRecord.FromNetworkError(_networkState, _commandResult, _testResults));

            // Reports OK whatever the test results were.
            Notifier.OnOk();
            Notifier.OnFinished();
        }
    }
}
