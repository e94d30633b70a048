/*
 * Turns NGUI press, drag and click messages into Pressed, Clicked and LongPressed events. A
 * press-down starts a timer in _pressedTime, and Update advances it each frame. Once the timer
 * reaches LongPressDelay, the long press fires and _longPressedOccured blocks the click that
 * follows. Releasing early or dragging clears the timer, so a later click passes through. With
 * LongPressDisabled set, Pressed and Clicked still fire but no timing is done.
 */
using System;
using Assets.Views.Base.Sound;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Buttons
{
    public class PressHandler : MonoBehaviour, IPressHandler
    {
        public event Action Clicked;
        public event Action LongPressed;
        public event Action<bool> Pressed;

        public bool LongPressDisabled = false;
        public float LongPressDelay = 1f;

        /// <summary>
        /// Proxies the sound held by SoundClipScript; without that component the getter returns
        /// null and the setter does nothing.
        /// </summary>
        public SoundAsset ClickSound
        {
            get
            {
                if (SoundClipScript != null)
                    return SoundClipScript.SoundAsset;
                return null;
            }
            set
            {
                if (SoundClipScript != null)
                    SoundClipScript.SoundAsset = value;
            }
        }

        public AudioClip LongPressSound { get; set; }
        public PlaySound SoundClipScript;

        public UIWidget Widget;

        /// <summary>
        /// Tied to the component's own enabled flag, so turning clicks off also stops Update and
        /// with it long-press timing; the optional Widget is toggled alongside.
        /// </summary>
        public bool ClickEnabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                if (Widget) Widget.enabled = value;

            }
        }

        public bool LongPressEnabled
        {
            get { return !LongPressDisabled; }
            set { LongPressDisabled = !value; }
        }

        public void SetDimensions(int width, int height)
        {
            if (Widget != null)
            {
                Widget.SetDimensions(width, height);
            }
        }

        /// <summary>
        /// Seconds held since the current press began; null when no press is being timed, because
        /// none is down, it was released or dragged, or the long press already fired.
        /// </summary>
        private float? _pressedTime = null;

        private bool _longPressedOccured;

        protected virtual void Update()
        {
            if (LongPressDisabled)
                return;

            if (_pressedTime.HasValue)
            {
                // Checked before adding deltaTime, so the event fires on the frame after the
                // threshold is crossed; e.g. with a delay of 1 and 0.3 s frames the timer reads 0,
                // 0.3, 0.6, 0.9, 1.2 and fires on the fifth Update.
                if (_pressedTime >= LongPressDelay)
                {
                    _longPressedOccured = true;

                    _pressedTime = null;

                    RaiseOnLongPress();
                }
                else
                {
                    _pressedTime += Time.deltaTime;
                }
            }
        }


        protected virtual void OnDrag(Vector2 delta)
        {
            if (LongPressDisabled)
                return;

            CancelLongPress();
        }

        protected void OnClick()
        {
            if (!LongPressDisabled)
            {
                // A click is dropped while the timer is still running or once a long press fired
                // during this press.
                if (_pressedTime.HasValue || _longPressedOccured)
                    return;
            }

            RaiseOnClick();
        }

        protected virtual void OnPress(bool isDown)
        {
            if (isDown)
            {
                RaiseOnPress();
                if (LongPressDisabled) return;

                _longPressedOccured = false;
                _pressedTime = 0f;
            }
            else
            {
                RaiseOnRelease();

                if (LongPressDisabled) return;

                // Covers a release that arrives after the timer passed the delay but before Update
                // raised the long press; a shorter hold just clears the timer.
                if (_pressedTime.HasValue)
                {
                    var time = _pressedTime.Value;
                    _pressedTime = null;

                    if (time >= LongPressDelay)
                    {
                        _longPressedOccured = true;
                        RaiseOnLongPress();
                    }
                }
            }
        }

        protected void CancelLongPress()
        {
            _pressedTime = null;
        }

        #region RaiseEvent
        private void RaiseOnClick()
        {
            if (ClickEnabled && Clicked != null)
                Clicked();
        }

        private void RaiseOnLongPress()
        {
            if ((!LongPressDisabled) && (LongPressed != null))
                LongPressed();
        }

        private void RaiseOnPress()
        {
            if (Pressed != null)
                Pressed(true);
        }

        private void RaiseOnRelease()
        {
            if (Pressed != null)
                Pressed(false);


        }
        #endregion
    }
}
