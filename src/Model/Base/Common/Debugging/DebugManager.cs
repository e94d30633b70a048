/*
 * Holds debug switches that the next processed command reads: a one-shot pause, a one-shot pause
 * followed by an error, a sticky pause for every command, and a one-shot logic exception code. The
 * setters and CommandProcess share one lock, so a flag set from another thread is either consumed
 * whole by one command or left for the next. CommandProcess takes a snapshot and clears the
 * one-shot values in the same locked step, then acts outside the lock so that sleeping never
 * blocks the setters.
 */
using System;
using System.Threading;
using Assets.Model.Base.Common.Errors;

namespace Assets.Model.Base.Common.Debugging
{
    public class DebugManager
    {
        private readonly object _syncObject = new object();

        private bool _commandWithPause;
        private bool _commandWithPauseAndError;
        /// <summary>
        /// Sticky: only ToggleAllCommandsPause changes it, and CommandProcess leaves it set.
        /// </summary>
        private bool _allCommandsWithPause;
        /// <summary>
        /// Null means no exception is queued. A new call replaces any earlier code that has not
        /// been consumed.
        /// </summary>
        private ErrorCode? _nextLogicExceptionCode;

        public void SetPauseForNextCommand()
        {
            lock (_syncObject)
            {
                _commandWithPause = true;
            }
        }

        public void SetPauseAndErrorForNextCommand()
        {
            lock (_syncObject)
            {
                _commandWithPauseAndError = true;
            }
        }

        public void ToggleAllCommandsPause()
        {
            lock (_syncObject)
            {
                _allCommandsWithPause = !_allCommandsWithPause;
            }
        }

        public void SetNextLogicException(ErrorCode code)
        {
            lock (_syncObject)
            {
                _nextLogicExceptionCode = code;
            }
        }

        public void CommandProcess()
        {
            bool commandWithPause;
            bool commandWithPauseAndError;
            bool allCommandsWithPause;
            ErrorCode? nextLogicExceptionCode;

            lock (_syncObject)
            {
                commandWithPause = _commandWithPause;
                commandWithPauseAndError = _commandWithPauseAndError;
                allCommandsWithPause = _allCommandsWithPause;
                nextLogicExceptionCode = _nextLogicExceptionCode;

                // One-shot values are cleared even when a higher-priority branch below wins, so
                // they are used up without effect. For example, with the sticky pause on, a queued
                // single pause just adds the 2-second sleep.
                _commandWithPause = false;
                _commandWithPauseAndError = false;
                _nextLogicExceptionCode = null;
            }

            // A queued code takes priority over every pause and throws before any sleep.
            if (nextLogicExceptionCode != null)
                throw new ClientLogicException(nextLogicExceptionCode.Value, "dummy error");

            if (allCommandsWithPause)
            {
                Thread.Sleep(2000);
            }
            else if (commandWithPause)
            {
                Thread.Sleep(5000);
            }
            else if (commandWithPauseAndError)
            {
                Thread.Sleep(5000);
                throw new Exception("dummy error");
            }
        }
        
        public static void DebugHelper()
        {
        }
    }
}
