using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Assets.Dependencies.Logging;

namespace Assets.Model.Base.Network.GameServer
{
    /// <summary>
    /// Tracks in-flight game commands so they can be aborted together; each tracked command carries
    /// the session number it started in.
    /// </summary>
    public static class GameCmdCoordinator
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly TimeSpan AbortTimeout = TimeSpan.FromSeconds(45);

        /// <summary>
        /// Signalled while no tracked command is running; AbortCommands waits on it for the running
        /// ones to finish.
        /// </summary>
        private static readonly ManualResetEvent AbortEvent = new ManualResetEvent(true);
        private static readonly object SyncObject = new object();
        private static readonly List<IGameCmd> RunningCommands = new List<IGameCmd>();

        /// <summary>
        /// Set only during AbortCommands, so no new command joins a batch that is being aborted.
        /// </summary>
        private static volatile bool _commandsStartBlocked;
        private static volatile int _session;

        /// <summary>
        /// Commands with IgnoreSession are never tracked and always allowed. Returns false only
        /// while an abort is in progress.
        /// </summary>
        public static bool TryAddCommand(IGameCmd command)
        {
            try
            {
                lock (SyncObject)
                {
                    if (command.IgnoreSession)
                    {
                        return true;
                    }
                    if (_commandsStartBlocked)
                    {
                        return false;
                    }
                    command.Session = _session;
                    RunningCommands.Add(command);
                    // Always true right after Add, so every tracked start clears the event.
                    if (RunningCommands.Count > 0)
                    {
                        AbortEvent.Reset();
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error("TryAddCommand() exception", e);
                // A failure in bookkeeping still lets the command run rather than blocking it.
                return true;
            }
        }

        /// <summary>
        /// Must be called once per command that TryAddCommand tracked; the last removal signals
        /// AbortEvent.
        /// </summary>
        public static void RemoveCommand(IGameCmd command)
        {
            try
            {
                lock (SyncObject)
                {
                    if (command.IgnoreSession)
                    {
                        return;
                    }
                    if (!RunningCommands.Remove(command))
                    {
                        Log.Error("GameCmdCoordinator.RemoveCommand: can't remove command from list");
                    }
                    if (RunningCommands.Count == 0)
                    {
                        AbortEvent.Set();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("RemoveCommand() exception", e);
            }
        }

        /// <summary>
        /// Bumping the session first makes IsCurrentSession false for every command already
        /// started, so late results from aborted commands can be told apart. Abort is called
        /// outside the lock so commands can call RemoveCommand without deadlocking.
        /// </summary>
        public static void AbortCommands()
        {
            try
            {
                IGameCmd[] commands;
                lock (SyncObject)
                {
                    _session++;
                    _commandsStartBlocked = true;
                    commands = RunningCommands.ToArray();
                }
                foreach (IGameCmd command in commands)
                {
                    command.Abort();
                }
                // Waits at most 45 seconds; on timeout it only logs, and Reset still clears the
                // list.
                if (!AbortEvent.WaitOne(AbortTimeout))
                {
                    Log.Error("GameCmdCoordinator.AbortCommands: AbortEvent timeout");
                }
            }
            catch (Exception e)
            {
                Log.Error("AbortCommands() exception", e);
            }
            finally
            {
                // Runs even after a timeout or exception, so the list is emptied and new commands
                // are unblocked again.
                Reset();
            }
        }

        private static void Reset()
        {
            try
            {
                lock (SyncObject)
                {
                    RunningCommands.Clear();
                    AbortEvent.Set();
                    _commandsStartBlocked = false;
                }
            }
            catch (Exception e)
            {
                Log.Error("Reset() exception", e);
            }
        }

        public static bool IsCurrentSession(IGameCmd command)
        {
            lock (SyncObject)
            {
                return command.IgnoreSession || command.Session == _session;
            }
        }

        public static string[] GetRunningCommands()
        {
            lock (SyncObject)
            {
                return RunningCommands.Select(c => c.Request.ServerMethod).ToArray();
            }
        }
    }
}
