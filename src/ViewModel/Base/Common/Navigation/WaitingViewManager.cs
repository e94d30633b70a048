/*
 * Combines two UserEditState sources: the command queue's state, taken from
 * UserEditCmdQueue.StateChanged, and a custom state set through SetWaitingView. Whichever has the
 * larger underlying value decides whether Active, the waiting flag, is set. Clicker actions run at
 * once while both are Unblocked. Otherwise they are collected and run just after the flag clears,
 * once the combined state is Unblocked again. Flag changes go through
 * AppModel.MainThread.DispatchOrEnqueue.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;

namespace Assets.ViewModel.Base.Common.Navigation
{
    public class WaitingViewManager : SimpleContext
    {
        #region Constructors and Destructors

        public WaitingViewManager()
        {
            UserEditCmdQueue.StateChanged += OnUserEditCmdQueueStateChanged;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The immediate case runs on the caller's thread. A queued action added twice runs twice.
        /// </summary>
        public void DoClickerAction(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            if (_queueState == UserEditState.Unblocked && _customState == UserEditState.Unblocked)
            {
                action();
            }
            else
            {
                _clickerCallback += action;
            }
        }

        public void SetWaitingView(UserEditState state)
        {
            OnCustomStateChanged(state);
        }

        #endregion

        #region Fields

        public readonly BoolProperty Active = new BoolProperty(false);

        private UserEditState _queueState;
        private UserEditState _customState;

        private Action _clickerCallback;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Only the two states are reset. Active and pending actions stay as they are, and no
        /// change is dispatched.
        /// </summary>
        public void Reset()
        {
            _queueState = UserEditState.Unblocked;
            _customState = UserEditState.Unblocked;
        }

        #endregion

        #region Private Methods

        private void OnCustomStateChanged(UserEditState state)
        {
            _customState = state;
            OnStateChanged();
        }

        private void OnUserEditCmdQueueStateChanged(UserEditState state)
        {
            _queueState = state;
            OnStateChanged();
        }

        private void OnStateChanged()
        {
            // Despite the names, prevState is the queue's state and newState the custom one. The
            // enum's declaration order sets which state wins.
            UserEditState prevState = _queueState;
            UserEditState newState = _customState;
            UserEditState maxState = (UserEditState)Math.Max((int)prevState, (int)newState);
            switch (maxState)
            {
                case UserEditState.Blocked:
                    {
                        AppModel.MainThread.DispatchOrEnqueue("WaitingViewManager.ShowWating", ShowWaiting);
                        break;
                    }
                // Clears the flag but keeps pending clicker actions until both states reach
                // Unblocked.
                case UserEditState.ClickersBlocked:
                    {
                        AppModel.MainThread.DispatchOrEnqueue("WaitingViewManager.HideWating", HideWaiting);
                        break;
                    }
                case UserEditState.Unblocked:
                    {
                        // The field is cleared before dispatching, so each pending action runs
                        // once. Actions added afterwards wait for the next Unblocked change, and
                        // HideWaiting runs before them.
                        Action callback = _clickerCallback;
                        if (callback == null)
                        {
                            AppModel.MainThread.DispatchOrEnqueue("WaitingViewManager.HideWating", HideWaiting);
                        }
                        else
                        {
                            _clickerCallback = null;
                            AppModel.MainThread.DispatchOrEnqueue("WaitingViewManager.HideWating+Callback", () =>
                                                                                                            {
                                                                                                                HideWaiting();
                                                                                                                callback();
                                                                                                            });
                        }
                        break;
                    }
            }
        }

        private void ShowWaiting()
        {
                Active.Set(true);
        }

        private void HideWaiting()
        {
                Active.Set(false);
        }

        #endregion
    }
}
