/*
 * Tweens the hue shift, saturation and brightness of a target widget as NGUI reports hover, press,
 * drag and selection on this object. OnInit binds the target, which defaults to this object, and
 * records its HSV as the normal value. It runs lazily from whichever entry point comes first.
 * Every event handler funnels into SetState, which acts only on an actual state change and starts
 * a TweenHsv toward the hover, pressed or default vector.
 */
using System;
using Assets.Views.NGUI.Extensions.Animations.Tweens;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Buttons
{
	[AddComponentMenu("Braredex/Buttons/Button HSV Simple")]
	[ExecuteInEditMode]
	public class ButtonHsvSimple : UIWidgetContainer
	{
		public string DisabledButtonSprite;
		public GameObject tweenTarget;
		/// <summary>
		/// Each vector holds (hue shift, saturation, brightness). A channel whose Update flag is
		/// off is overwritten with the widget's live value on each state change, so the tween
		/// leaves that channel untouched.
		/// </summary>
		public Vector3 hover = new Vector3(0f, 1.2f, 1.2f);
		public Vector3 pressed = new Vector3(0f, 1.5f, 1.5f);
		public float duration = 0.1f;
		public bool UpdateSaturation = true;
		public bool UpdateBrightness = true;
		public bool UpdateHueShift;

		protected Vector3 mStartingHsv;
		protected Vector3 mDefaultHsv;
		protected bool mInitDone;
		protected UIWidget mWidget;
		protected State mState;

		protected UISprite _currentSprite;

		public bool pixelSnap;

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
				// Forcing the stored state to Disabled makes the next SetState see a change and
				// re-tween the current state with the new default. If the state was already
				// Disabled, nothing is re-applied.
				var s = mState;
				mState = State.Disabled;
				SetState(s, false);
			}
		}

		public void ResetDefaultColor()
		{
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
			SetState(State.Normal, true);
		}

		public virtual void SetState(State newState, bool instant)
		{
			if (!mInitDone)
			{
				OnInit();
			}
			if (mState != newState)
			{
				mState = newState;

				// Copying the live values into all three vectors makes a disabled channel tween to
				// where it already is. For example, with UpdateHueShift off and HueShift at 0.3,
				// hover.x and pressed.x both become 0.3.
				if (!UpdateHueShift && mWidget)
				{
					mDefaultHsv.x = pressed.x = hover.x = mWidget.HueShift;
				}
				if (!UpdateSaturation && mWidget)
				{
					mDefaultHsv.y = pressed.y = hover.y = mWidget.Saturation;
				}
				if (!UpdateBrightness && mWidget)
				{
					mDefaultHsv.z = pressed.z = hover.z = mWidget.Brightness;
				}

				TweenHsv tc;
				switch (mState)
				{
					case State.Hover:
						tc = TweenHsv.Begin(tweenTarget, duration, hover);
						break;
					case State.Pressed:
						tc = TweenHsv.Begin(tweenTarget, duration, pressed);
						break;
					default:
						tc = TweenHsv.Begin(tweenTarget, duration, mDefaultHsv);
						break;
				}
				// An instant change jumps the tween to its end value and disables it, so no
				// interpolation is visible.
				if (instant && (tc != null))
				{
					tc.value = tc.to;
					tc.enabled = false;
				}
			}
		}
		public virtual void OnInit()
		{
			mInitDone = true;
			if (tweenTarget == null)
				tweenTarget = gameObject;

			mWidget = tweenTarget.GetComponent<UIWidget>();
			if (mWidget != null)
			{
				mDefaultHsv = mWidget.Hsv;
				mStartingHsv = mDefaultHsv;
			}
			else
			{
				throw new NullReferenceException("Button must containe UIWidget");
			}
		}
		protected virtual void OnEnable()
		{
			if (mInitDone)
			{
				// A controller highlights by selection and a mouse by hover; any other scheme,
				// such as touch, falls back to Normal.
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
		protected virtual void OnHover(bool isOver)
		{
			if (!mInitDone)
			{
				OnInit();
			}
			if (tweenTarget != null)
			{
				SetState(isOver ? State.Hover : State.Normal, false);
			}
		}
		protected virtual void OnPress(bool isPressed)
		{
			if (UICamera.currentTouch == null)
				return;
			if (!mInitDone)
			{
				OnInit();
			}
			if (tweenTarget != null)
			{
				if (isPressed)
				{
					SetState(State.Pressed, false);
				}
				else if (UICamera.currentTouch.current == gameObject)
				{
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
					SetState(State.Normal, false);
				}
			}
		}
		protected virtual void OnDragOver()
		{
			if (UICamera.currentTouch.pressed == gameObject)
			{
				if (!mInitDone)
				{
					OnInit();
				}
				if (tweenTarget != null)
				{
					SetState(State.Pressed, false);
				}
			}
		}
		protected virtual void OnDragOut()
		{
			if (UICamera.currentTouch.pressed != gameObject)
			{
				return;
			}
			if (!mInitDone)
			{
				OnInit();
			}
			if (tweenTarget != null)
			{
				SetState(State.Normal, false);
			}
		}
		protected virtual void OnSelect(bool isSelected)
		{
			// Gaining selection matters only with a controller. Losing selection always resets to
			// Normal through OnHover(false).
			if (isSelected && UICamera.currentScheme != UICamera.ControlScheme.Controller)
			{
				return;
			}
			if (tweenTarget != null)
			{
				OnHover(isSelected);
			}
		}
		public enum State
		{
			Normal,
			Hover,
			Pressed,
			Disabled,
		}
	}
}
