/*
 * Turns NGUI press, click and drag callbacks into Pressed, Clicked and LongPressed events.
 * Pressing down starts a timer in _pressedTime, which Update advances each frame. When the timer
 * reaches LongPressDelay, a long press fires once and the timer clears; a release past the delay
 * does the same. Dragging cancels the timer. OnClick drops the click while the timer is still set
 * or after a long press fired for this press, so a press yields a click or a long press. With
 * LongPressDisabled, timing is skipped and every click goes through.
 */
using Assets.Views.Base.Sound;

using System;

using UnityEngine;

namespace Assets.Views.Base.Common.Buttons
{
    public class PressHandler : MonoBehaviour, IPressHandler
    {
        #region Fields

        /// <summary>
        /// Null when no press is being timed; otherwise the seconds held so far.
        /// </summary>
        private float? _pressedTime;
        /// <summary>
        /// Set when a long press fires and cleared on the next press-down; it makes OnClick drop
        /// the click for that press.
        /// </summary>
        private bool _longPressedOccured;

        public bool LongPressDisabled;
        /// <summary>
        /// Seconds a press must last before LongPressed fires.
        /// </summary>
        public float LongPressDelay = 1f;

        public PlaySound SoundClipScript;

        public UIWidget Widget;

        #endregion

        #region Properties

        public SoundAsset ClickSound
        {
            get
            {
                return SoundClipScript != null ? SoundClipScript.SoundAsset : null;
            }

            set
            {
                if (SoundClipScript != null)
                {
                    SoundClipScript.SoundAsset = value;
                }
            }
        }

        public AudioClip LongPressSound { get; set; }

        /// <summary>
        /// Maps to the behaviour's enabled flag, so disabling clicks also stops Update and
        /// long-press timing, and disables the Widget too.
        /// </summary>
        public bool ClickEnabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                if (Widget)
                {
                    Widget.enabled = value;
                }
            }
        }

        public bool LongPressEnabled
        {
            get { return !LongPressDisabled; }
            set { LongPressDisabled = !value; }
        }

        #endregion

        #region Actions

        public event Action Clicked;

        public event Action LongPressed;

        public event Action<bool> Pressed;

        #endregion Actions

        #region Unity Events

        protected virtual void Update()
        {
            if (LongPressDisabled)
            {
                return;
            }

            if (_pressedTime != null)
            {
                // The comparison runs before time is added, so the event comes one Update later.
                // With a delay of 1 and frames of 0.4, the timer reads 0, 0.4, 0.8 and 1.2, and
                // fires on the fourth Update.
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
            {
                return;
            }

            // After a drag, neither Update nor release can raise a long press for this press.
            CancelLongPress();
        }

        protected void OnClick()
        {
            if (!LongPressDisabled && (_pressedTime != null || _longPressedOccured))
            {
                return;
            }

            RaiseOnClick();
        }

        protected virtual void OnPress(bool isDown)
        {
            if (isDown)
            {
                // Pressed(true) is raised even when long press is disabled.
                RaiseOnPress();
                if (LongPressDisabled)
                {
                    return;
                }

                // Resets the per-press flag so an earlier long press does not block this press's
                // click.
                _longPressedOccured = false;
                _pressedTime = 0;
            }
            else
            {
                RaiseOnRelease();
                if (LongPressDisabled)
                {
                    return;
                }

                // Catches presses that passed the delay before Update could fire them, so the long
                // press fires on release.
                if (_pressedTime != null)
                {
                    float time = _pressedTime.Value;
                    _pressedTime = null;
                    if (time >= LongPressDelay)
                    {
                        _longPressedOccured = true;
                        RaiseOnLongPress();
                    }
                }
            }
        }

        #endregion

        #region Privates

        protected void CancelLongPress()
        {
            _pressedTime = null;
        }

        private void RaiseOnClick()
        {
            if (ClickEnabled && Clicked != null)
            {
                Clicked();
            }
        }

        private void RaiseOnLongPress()
        {
            // LongPressDisabled is checked again because it can change while a press is being
            // timed.
            if (!LongPressDisabled && LongPressed != null)
            {
                LongPressed();
            }
        }

        private void RaiseOnPress()
        {
            if (Pressed != null)
            {
                Pressed(true);
            }
        }

        private void RaiseOnRelease()
        {
            if (Pressed != null)
            {
                Pressed(false);
            }
        }

        public void SetDimensions(int width, int height)
        {
            if (Widget != null)
            {
                Widget.SetDimensions(width, height);
            }
        }

        #endregion
    }
}
