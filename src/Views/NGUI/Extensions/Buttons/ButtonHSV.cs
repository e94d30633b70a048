/*
 * Gives an NGUI button hover, pressed and disabled looks by tweening an HSV value on a UIWidget
 * with TweenHsv, and swaps sprite names when the widget is a UISprite. NGUI input events and
 * enabling or disabling the component all end in SetState. SetState starts a tween only when the
 * state changes, but reapplies the sprite on every call. OnInit must run before any of this: it
 * picks the tween target and reads the widget's starting HSV and normal sprite. It is triggered
 * lazily from Awake, SetState, the input handlers and the property getters.
 */
using System;
using Assets.Views.NGUI.Extensions.Animations.Tweens;

using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Buttons
{
    [ExecuteInEditMode]
    [AddComponentMenu("Braredex/Buttons/Button HSV")]
    public class ButtonHsv : UIWidgetContainer
    {
        /// <summary>
        /// Each state selects both an HSV target and a sprite in SetState; Normal tweens to
        /// mDefaultHsv and shows the normal sprite.
        /// </summary>
        public enum State
        {
            Normal,
            Hover,
            Pressed,
            Disabled,
        }

        /// <summary>
        /// Game object tweened by the hover events.
        /// </summary>

        public GameObject tweenTarget;

        /// <summary>
        /// Color applied when the mouse hovers over the object.
        /// </summary>

        public Vector3 hover = new Vector3(0f, 1.2f, 1.2f);

        /// <summary>
        /// Color applied when the mouse is pressed.
        /// </summary>

        public Vector3 pressed = new Vector3(0f, 1.5f, 1.5f);

        /// <summary>
        /// Color applied when the object is disabled by setting isEnabled = false.
        /// </summary>

        public Vector3 disabledHsv = new Vector3(0f, 0f, 1f);

        /// <summary>
        /// Duration of the tween effect.
        /// </summary>

        public float duration = 0.1f;

        /// <summary>
        /// If true - hue of widget will change
        /// </summary>

        public bool UpdateHueShift = true;
        
        /// <summary>
        /// Button hsv values at the start
        /// </summary>
        protected Vector3 mStartingHsv;
        /// <summary>
        /// HSV that the Normal state tweens to; it starts equal to mStartingHsv and changes through
        /// defaultHsv.
        /// </summary>
        protected Vector3 mDefaultHsv;

        /// <summary>
        /// Set by OnInit and checked throughout, so OnInit runs before the widget or the normal
        /// sprite is used.
        /// </summary>
        protected bool mInitDone;
        protected UIWidget mWidget;
        protected State mState = State.Normal;

        public static UIButton current;

        /// <summary>
        /// Setting the state animates instead of jumping, because instant is false.
        /// </summary>
        public State state
        {
            get { return mState; }
            set { SetState(value, false); }
        }

        public Vector3 defaultHsv
        {
            get
            {
                if (!mInitDone) OnInit();
                return mDefaultHsv;
            }
            set
            {
                if (!mInitDone) OnInit();
                mDefaultHsv = value;
                // Marks the state Disabled first so SetState sees a change and tweens to the new
                // default; if the button was already Disabled, the saved state equals mState and
                // no tween runs.
                var state = mState;
                mState = State.Disabled;
                SetState(state, false);
            }
        }

        /// <summary>
        /// Whether the collider or the collider's parent is enabled.
        /// </summary>

        public virtual bool isEnabled
        {
            // Reads true only when the component is enabled and an enabled 3D or 2D collider is
            // present; with no collider it reads false.
            get
            {
                if (!enabled) return false;
                var col = GetComponent<Collider>();
                if (col && col.enabled) return true;
                var col2D = GetComponent<Collider2D>();
                return col2D && col2D.enabled;
            }
            set
            {
                if (isEnabled != value)
                {
                    var col = GetComponent<Collider>();

                    if (col != null)
                    {
                        col.enabled = value;
                        SetState(value ? State.Normal : State.Disabled, false);
                    }
                    else
                    {
                        var col2D = GetComponent<Collider2D>();

                        if (col2D != null)
                        {
                            col2D.enabled = value;
                            SetState(value ? State.Normal : State.Disabled, false);
                        }
                        else
                        {
                            // With neither collider type present, only the component's enabled
                            // flag changes and SetState is not called.
                            enabled = value;
                        }
                    }
                }
            }
        }

        public void ResetDefaultColor()
        {
            // Restores the HSV read from the widget in OnInit, retweening the same way as the
            // defaultHsv setter.
            defaultHsv = mStartingHsv;
        }

        private void Awake()
        {
            if (!mInitDone)
            {
                OnInit();
            }
        }

        private void Start()
        {
            // Snaps to Disabled without a tween, so a button that starts disabled shows that look
            // at once.
            if (!isEnabled)
            {
                SetState(State.Disabled, true);
            }
        }

        /// <summary>
        /// Change the visual state.
        /// </summary>

        public virtual void SetState(State state, bool instant)
        {
            if (!mInitDone)
            {
                mInitDone = true;
                OnInit();
            }

            if (mState != state)
            {
                mState = state;

                // Update the hueshift
                if (!UpdateHueShift && mWidget != null)
                {
                    // With UpdateHueShift off, the widget's current hue shift is copied into x of
                    // every target, so tweens change only the other two components and hue stays
                    // where it is.
                    mDefaultHsv.x = disabledHsv.x = pressed.x = hover.x = mWidget.HueShift;
                }

                // Tween to the new value

                TweenHsv t;

                switch (mState)
                {
                    case State.Hover:
                        t = TweenHsv.Begin(tweenTarget, duration, hover);
                        break;
                    case State.Pressed:
                        t = TweenHsv.Begin(tweenTarget, duration, pressed);
                        break;
                    case State.Disabled:
                        t = TweenHsv.Begin(tweenTarget, duration, disabledHsv);
                        break;
                    default:
                        t = TweenHsv.Begin(tweenTarget, duration, mDefaultHsv);
                        break;
                }

                // Instant jumps the tween to its end value and disables it, so no animation plays.
                if (instant && t != null)
                {
                    t.value = t.to;
                    t.enabled = false;
                }
            }

            // Uses the requested state; SetSprite skips empty names, so states without a sprite
            // name keep the current sprite.
            switch (state)
            {
                case State.Normal:
                    SetSprite(mNormalSprite);
                    break;
                case State.Hover:
                    SetSprite(hoverSprite);
                    break;
                case State.Pressed:
                    SetSprite(pressedSprite);
                    break;
                case State.Disabled:
                    SetSprite(disabledSprite);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The currently set sprite string.
        /// </summary>

        public string normalSprite
        {
            get
            {
                if (!mInitDone) OnInit();
                return mNormalSprite;
            }
            set
            {
                // When the sprite currently shows the old normal sprite, the new name is shown at
                // once and the sprite is marked dirty; otherwise the name is only stored and shown
                // when the state is Normal.
                if (mSprite != null && !String.IsNullOrEmpty(mNormalSprite) && mNormalSprite == mSprite.spriteName)
                {
                    mNormalSprite = value;
                    SetSprite(value);
                    NGUITools.SetDirty(mSprite);
                }
                else
                {
                    mNormalSprite = value;
                    if (mState == State.Normal) SetSprite(value);
                }
            }
        }

        /// <summary>
        /// Initialize the reference values.
        /// </summary>

        protected virtual void OnInit()
        {
            mInitDone = true;
            // The target defaults to this object and must hold a UIWidget, or OnInit throws.
            if (tweenTarget == null) tweenTarget = gameObject;
            mWidget = tweenTarget.GetComponent<UIWidget>();

            if (mWidget != null)
            {
                mDefaultHsv = mWidget.Hsv;
                // Kept for ResetDefaultColor, since mDefaultHsv can later change through
                // defaultHsv.
                mStartingHsv = mDefaultHsv;
            }
            else
            {
                throw new NullReferenceException("Button must containe UIWidget");
            }

            // Sprite swapping works only when the widget itself is a UISprite.
            mSprite = mWidget as UISprite;

            if (mSprite != null)
            {
                mNormalSprite = mSprite.spriteName;
            }
        }

        protected virtual void OnEnable()
        {
            if (isEnabled)
            {
                // Once initialised, restores the look that matches whether the object is selected
                // (controller) or hovered (mouse); other schemes fall back to Normal.
                if (mInitDone)
                {
                    if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
                    {
                        OnHover(UICamera.selectedObject == gameObject);
                    }
                    else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse)
                    {
                        OnHover(UICamera.hoveredObject == gameObject);
                    }
                    else
                    {
                        SetState(State.Normal, false);
                    }
                }
            }
            else
            {
                SetState(State.Disabled, true);
            }
        }

        protected virtual void OnDisable()
        {
            if (mInitDone && tweenTarget != null)
            {
                // Snaps to Normal and resets any TweenHsv on the target to the default HSV, so the
                // button shows its normal look when enabled again.
                SetState(State.Normal, true);
                var tv = tweenTarget.GetComponent<TweenHsv>();

                if (tv != null)
                {
                    tv.value = mDefaultHsv;
                    tv.enabled = false;
                }
            }
        }

        /// <summary>
        /// Update the visual state.
        /// </summary>

        protected virtual void OnHover(bool isOver)
        {
            if (isEnabled)
            {
                if (!mInitDone) OnInit();

                if (tweenTarget != null)
                {
                    SetState(isOver ? State.Hover : State.Normal, false);
                }
            }
        }

        /// <summary>
        /// Update the visual state.
        /// </summary>

        protected virtual void OnPress(bool isPressed)
        {
            // Requires a current touch, because the release handling below reads
            // UICamera.currentTouch.
            if (isEnabled && UICamera.currentTouch != null)
            {
                if (!mInitDone) OnInit();

                if (tweenTarget != null)
                {
                    if (isPressed)
                    {
                        SetState(State.Pressed, false);
                    }
                    else if (UICamera.currentTouch.current == gameObject)
                    {
                        // Released over the button: Hover when a controller is in use or the mouse
                        // still hovers it, otherwise Normal.
                        if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
                        {
                            SetState(State.Hover, false);
                        }
                        else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject == gameObject)
                        {
                            SetState(State.Hover, false);
                        }
                        else
                        {
                            SetState(State.Normal, false);
                        }
                    }
                    else
                    {
                        // A release elsewhere returns to Normal.
                        SetState(State.Normal, false);
                    }
                }
            }
        }

        /// <summary>
        /// Update the visual state.
        /// </summary>

        protected virtual void OnDragOver()
        {
            // Reacts only while this button is the pressed one, so dragging back over it shows
            // Pressed again.
            if (isEnabled && UICamera.currentTouch.pressed == gameObject)
            {
                if (!mInitDone) OnInit();

                if (tweenTarget != null)
                {
                    SetState(State.Pressed, false);
                }
            }
        }

        /// <summary>
        /// Update the visual state.
        /// </summary>

        protected virtual void OnDragOut()
        {
            // Dragging off the pressed button shows Normal until the pointer re-enters it.
            if (isEnabled && UICamera.currentTouch.pressed == gameObject)
            {
                if (!mInitDone) OnInit();

                if (tweenTarget != null)
                {
                    SetState(State.Normal, false);
                }
            }
        }

        /// <summary>
        /// Fired when the object gets selected (input controller selected, not UI selected).
        /// </summary>

        protected virtual void OnSelect(bool isSelected)
        {
            if (isEnabled)
            {
                // Deselection always clears the hover look; selection shows it only under the
                // controller scheme.
                if (!isSelected || UICamera.currentScheme == UICamera.ControlScheme.Controller)
                {
                    if (tweenTarget != null)
                    {
                        OnHover(isSelected);
                    }
                }
            }
        }

        /// <summary>
        /// Set the sprite shown by the button.
        /// </summary>

        protected void SetSprite(string sp)
        {
            // Skips null or empty names and names already shown, so MakePixelPerfect runs only on
            // a real change.
            if (mSprite != null && !String.IsNullOrEmpty(sp) && mSprite.spriteName != sp)
            {
                mSprite.spriteName = sp;
                if (pixelSnap) mSprite.MakePixelPerfect();
            }
        }

        public string hoverSprite;
        public string pressedSprite;
        public string disabledSprite;
        /// <summary>
        /// When true, each sprite change resizes the sprite to its pixel-perfect size.
        /// </summary>
        public bool pixelSnap;

        /// <summary>
        /// Not serialized; OnInit reads it from the sprite instead.
        /// </summary>
        [NonSerialized]
        private string mNormalSprite;

        [NonSerialized]
        private UISprite mSprite;
    }
}
