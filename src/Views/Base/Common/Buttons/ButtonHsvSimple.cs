/*
 * A reduced HSV button. Input handlers map hover, press and drag to a state, and SetState tweens
 * the target widget's HSV through TweenHsv. It has no sprite swapping and no collider check, so it
 * reacts whether or not it has a collider. Disabled has no target of its own and tweens to the
 * default HSV. Each of hue, saturation and brightness can be held at the widget's current value
 * through the Update flags. OnInit resolves the target, captures the starting HSV and must precede
 * any tween; handlers call it lazily.
 */
using Assets.Views.Base.Common.Animations.Tweens;
using System;
using UnityEngine;

namespace Assets.Views.Base.Common.Buttons
{
	/// <summary>
	///     Simple modification of UIButtonColor by setting Hue Shift
	/// </summary>
	[AddComponentMenu( "Braredex/Buttons/Button HSV Simple" )]
	[ExecuteInEditMode]
	public class ButtonHsvSimple : UIWidgetContainer
	{
		/// <summary>
		///     Target button state
		/// </summary>
		public enum State
		{
			Normal,
			Hover,
			Pressed,
			Disabled,
		}

		#region Inspector fields

		public string DisabledButtonSprite;

		/// <summary>
		/// Defaults to false, so hue is held fixed unless enabled in the inspector.
		/// </summary>
		public bool UpdateHueShift;

		/// <summary>
		///     Object by what components will be tweened
		/// </summary>
		public GameObject tweenTarget;

		/// <summary>
		///     Settings for pressed state
		/// </summary>
		public Vector3 pressed = new Vector3( 0f, 1.5f, 1.5f );

		/// <summary>
		///     Settings for hover state
		/// </summary>
		public Vector3 hover = new Vector3( 0f, 1.2f, 1.2f );

		public float duration = 0.1f;
		/// <summary>
		/// When false, the matching component of the default, pressed and hover targets is
		/// overwritten with the widget's value on each state change. With UpdateBrightness false
		/// and widget brightness 0.8, for example, all three targets use z = 0.8.
		/// </summary>
		public bool UpdateSaturation = true;
		public bool UpdateBrightness = true;

		protected Vector3 mStartingHsv;
		protected Vector3 mDefaultHsv;
		protected bool mInitDone;
		protected UIWidget mWidget;
		protected State mState = State.Normal;
		protected UISprite _currentSprite;
		public bool pixelSnap;

		#endregion

		#region Properties

		public State state
		{
			get
			{
				return mState;
			}
			set
			{
				SetState( value, false );
			}
		}

		public Vector3 defaultHsv
		{
			get
			{
				if ( !mInitDone )
				{
					OnInit();
				}
				return mDefaultHsv;
			}
			set
			{
				if ( !mInitDone )
					OnInit();
				mDefaultHsv = value;
				// Temporarily marking the state as Disabled makes SetState see a change and tween
				// to the new default; when the state is already Disabled, no tween starts.
				State uiState = mState;
				mState = State.Disabled;
				SetState( uiState, false );
			}
		}

		#endregion

		public void ResetDefaultColor()
		{
			defaultHsv = mStartingHsv;
		}

		private void Awake()
		{
			if ( !mInitDone )
				OnInit();
		}

		private void Start()
		{
			// mState starts as Normal, so this snaps only if the state was changed before Start.
			SetState( State.Normal, true );
		}

		/// <summary>
		///     Main method, that should be used to change button state
		/// </summary>
		/// <param name="newState"></param>
		/// <param name="instant"></param>
		public virtual void SetState( State newState, bool instant )
		{
			if ( !mInitDone )
			{
				OnInit();
			}
			if ( mState != newState )
			{
				mState = newState;
				if ( !UpdateHueShift && mWidget )
				{
					// Held values are re-read on every state change, so they follow the widget's
					// value at that moment.
					mDefaultHsv.x = pressed.x = hover.x = mWidget.HueShift;
				}
				if ( !UpdateSaturation && mWidget )
				{
					mDefaultHsv.y = pressed.y = hover.y = mWidget.Saturation;
				}
				if ( !UpdateBrightness && mWidget )
				{
					mDefaultHsv.z = pressed.z = hover.z = mWidget.Brightness;
				}

				TweenHsv tweenHsv;
				switch ( mState )
				{
					case State.Hover:
						tweenHsv = TweenHsv.Begin( tweenTarget, duration, hover );
						break;
					case State.Pressed:
						tweenHsv = TweenHsv.Begin( tweenTarget, duration, pressed );
						break;
					// Normal and Disabled both target the default HSV.
					default:
						tweenHsv = TweenHsv.Begin( tweenTarget, duration, mDefaultHsv );
						break;
				}
				// Jumps the tween to its end value and disables it, so the HSV changes at once.
				if ( instant && tweenHsv != null )
				{
					tweenHsv.value = tweenHsv.to;
					tweenHsv.enabled = false;
				}
			}
		}

		/// <summary>
		/// Public here, so outside code can force initialization; it throws when tweenTarget lacks
		/// a UIWidget.
		/// </summary>
		public virtual void OnInit()
		{
			mInitDone = true;
			if ( tweenTarget == null )
			{
				tweenTarget = gameObject;
			}
			mWidget = tweenTarget.GetComponent<UIWidget>();
			if ( mWidget != null )
			{
				mDefaultHsv = mWidget.Hsv;
				mStartingHsv = mDefaultHsv;
			}
			else
			{
				throw new NullReferenceException( "Button must containe UIWidget" );
			}
		}

		/// <summary>
		///     OnEnable event
		/// </summary>
		protected virtual void OnEnable()
		{
			// Before the first OnInit nothing happens. Afterwards hover is re-derived from the
			// selected object under a controller, from the hovered object under a mouse, and
			// Normal otherwise.
			if ( mInitDone )
			{
				if ( UICamera.currentScheme == UICamera.ControlScheme.Controller )
				{
					OnHover( UICamera.selectedObject == gameObject );
					return;
				}
				if ( UICamera.currentScheme == UICamera.ControlScheme.Mouse )
				{
					OnHover( UICamera.hoveredObject == gameObject );
					return;
				}
				SetState( State.Normal, false );
			}
		}

		/// <summary>
		///     OnHover handler
		/// </summary>
		protected virtual void OnHover( bool isOver )
		{
			if ( !mInitDone )
			{
				OnInit();
			}
			if ( tweenTarget != null )
			{
				SetState( ( !isOver ) ? State.Normal : State.Hover, false );
			}
		}

		/// <summary>
		///     Input event
		/// </summary>
		/// <param name="isPressed"></param>
		protected virtual void OnPress( bool isPressed )
		{
			// Release returns to Hover only while the touch stays on this object, under a
			// controller or with the mouse still hovering it; any other release gives Normal.
			if ( UICamera.currentTouch != null )
			{
				if ( !mInitDone )
				{
					OnInit();
				}
				if ( tweenTarget == null )
				{
					return;
				}
				if ( isPressed )
				{
					SetState( State.Pressed, false );
					return;
				}
				if ( UICamera.currentTouch.current == gameObject )
				{
					if ( UICamera.currentScheme == UICamera.ControlScheme.Controller )
					{
						SetState( State.Hover, false );
						return;
					}
					if ( UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject == gameObject )
					{
						SetState( State.Hover, false );
						return;
					}
				}
				SetState( State.Normal, false );
			}
		}

		/// <summary>
		///     DragOver handler
		/// </summary>
		protected virtual void OnDragOver()
		{
			// Only the object that took the press reacts to drag-over and drag-out.
			if ( UICamera.currentTouch.pressed != gameObject )
			{
				return;
			}
			if ( !mInitDone )
			{
				OnInit();
			}
			if ( tweenTarget != null )
			{
				SetState( State.Pressed, false );
			}
		}

		/// <summary>
		///     DragOut handler
		/// </summary>
		protected virtual void OnDragOut()
		{
			if ( UICamera.currentTouch.pressed != gameObject )
			{
				return;
			}
			if ( !mInitDone )
			{
				OnInit();
			}
			if ( tweenTarget != null )
			{
				SetState( State.Normal, false );
			}
		}

		/// <summary>
		///     Just calls <see cref="OnHover(bool)" /> by schemes
		/// </summary>
		/// <param name="isSelected"></param>
		protected virtual void OnSelect( bool isSelected )
		{
			// Selection counts as hover only under the controller scheme; deselection always
			// passes through as hover ending.
			if ( isSelected && UICamera.currentScheme != UICamera.ControlScheme.Controller )
			{
				return;
			}
			if ( tweenTarget != null )
			{
				OnHover( isSelected );
			}
		}
	}
}
