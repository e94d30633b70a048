/*
 * Drives one button of an error popup. Set picks the text for the dialog result and, for results
 * listed as timed, blocks the button for the given milliseconds. A thread-pool timer ticks once a
 * second and queues UpdateButton on the main thread, so the text shows the remaining seconds and
 * the state stays Disabled until the allow time passes. Click forwards the result only while the
 * published state is not Disabled.
 */
using System;
using System.Threading;

using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls
{
    public class ErrorPopupButtonContext : SimpleContext
    {
        public readonly StringProperty Text = new StringProperty();

        public readonly IntProperty StateId = new IntProperty();

        public Action<ErrorDialogResult> OnClick;

        private ErrorDialogResult _errorDialogResult;

        private DateTime? _allowTime;

        private Timer _timer;

        private string _text;

        private bool _canContainTimer;

        private ButtonState _buttonState;

        public void Set(ButtonState state, ErrorDialogResult errorDialogResult, int timeoutMs)
        {
            _text = DialogHelper.FetchButtonTextByResult(errorDialogResult);
            _errorDialogResult = errorDialogResult;

            _canContainTimer = DialogHelper.ButtonsWithTimer.Contains(errorDialogResult);
            _buttonState = state;

            if (_canContainTimer)
            {
                SetTimeout(timeoutMs);
            }

            UpdateButton();
        }

        private void UpdateButton()
        {
            Text.Set(_canContainTimer ? GetButtonTextWithTimer() : _text);
            StateId.Set((int)GetButtonState());
        }

        private void SetTimeout(int timeoutMs)
        {
            // A zero or negative timeout sets no allow time, so the button is enabled at once and
            // its text has no suffix.
            if (timeoutMs <= 0)
            {
                return;
            }

            _allowTime = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            // The timer fires once after one second and re-arms for another second while the allow
            // time has not passed, then disposes itself. The update is queued before that check,
            // so one last refresh after expiry shows the plain text and the state given to Set.
            _timer = new Timer(o =>
            {
                AppModel.MainThread.EventQueue.Enqueue("ErrorPopupContext.Timer", UpdateButton);

                if (DateTime.UtcNow <= _allowTime.Value)
                {
                    _timer.Change(1000, Timeout.Infinite);
                }
                else
                {
                    _timer.Dispose( );
                    _timer = null;
                }
            }, null, 1000, Timeout.Infinite );
        }

        private ButtonState GetButtonState()
        {
            // While the allow time is in the future, the button is Disabled whatever state Set was
            // given; afterwards the given state applies.
            return _allowTime.HasValue && _allowTime.Value > DateTime.UtcNow ? ButtonState.Disabled : _buttonState;
        }
    
        private string GetButtonTextWithTimer()
        {
            string suffix = null;

            if (_allowTime.HasValue && _allowTime.Value > DateTime.UtcNow)
            {
                // Seconds is the whole-seconds part of the span, so with 2.7 seconds left the
                // suffix reads " (2s)".
                suffix = string.Format(" ({0}s)", ( _allowTime.Value - DateTime.UtcNow ).Seconds);
            }

            return _text + suffix;
        }

        public void Click()
        {
            // This checks the last published StateId, which the timer refreshes, rather than
            // recomputing the state from the clock.
            if (OnClick != null && StateId.Value != (int)ButtonState.Disabled)
            {
                OnClick(_errorDialogResult);
            }
        }
    }
}
