/*
 * Runs a fixed list of asynchronous steps in order as one command. Each step receives Handle as
 * its completion callback and calls it with null to continue or with an exception to fail; a step
 * that never calls it leaves the command waiting. After the last step, OnOk fires. Stop registers
 * a callback that the next check hands to the main thread instead of continuing, which also
 * suppresses the command's own notifications.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.ViewModel.Base;
using UnityEngine;

namespace Assets.Model.Base.Gameplay.Login.Commands
{
    public class ComplexCmd : WrapperCmd
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Action<Action<Exception>>[] _steps;

        /// <summary>
        /// Index of the next step. It is incremented before the step runs, so a step that calls
        /// back right away moves on to the following one.
        /// </summary>
        private int _i;

        /// <summary>
        /// Read at every check; volatile makes a value written on another thread visible here.
        /// </summary>
        private volatile Action _stopCallback;

        public ComplexCmd(params Action<Action<Exception>>[] steps) : base("ComplexCmd")
        {
            _steps = steps;
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            Handle(null);
        }

        public void Stop(Action callback)
        {
            _stopCallback = callback;
        }

        private void Handle(Exception ex)
        {
            if (StopIfNeed()) return;

            try
            {
                if (ex != null)
                    OnError(ex);
                else if (_i < _steps.Length)
                {
                    try
                    {
                        // A callback made during the step recurses into Handle, so a run of such
                        // steps nests on the call stack.
                        _steps[_i++](Handle);
                    }
                    catch (Exception e)
                    {
                        // An exception thrown by the step itself ends the command as an error, the
                        // same as one passed to the callback.
                        OnError(e);
                    }
                }
                else
                {
                    OnOk();
                }
            }
            catch (Exception e)
            {
                OnError(e);
            }
        }

        private void OnError(Exception ex)
        {
            Log.Error("Step error", ex);
            if (StopIfNeed()) return;

            FaultDto = new FaultDto(ex);
            Notifier.OnError();
            Notifier.OnFinished();
        }

        private void OnOk()
        {
            if (StopIfNeed()) return;

            Notifier.OnOk();
            Notifier.OnFinished();
        }

        /// <summary>
        /// Returns true when Stop has been called, after handing its callback to the main thread;
        /// callers then return without notifying. If dispatching throws, the app is restarted and
        /// true is still returned.
        /// </summary>
        private bool StopIfNeed()
        {
            try
            {
                if (_stopCallback == null) return false;
                AppModel.MainThread.DispatchOrEnqueue("ComplexCmd.Stop", _stopCallback);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error at execution callback! Restarting...", ex);
                AppViewModel.Restart();
                return true;
            }
        }
    }
}
