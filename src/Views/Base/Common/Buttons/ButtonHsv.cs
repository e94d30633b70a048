/*
 * Drives a button's look from NGUI input events. OnHover, OnPress, OnDragOver, OnDragOut and
 * OnSelect each pick one of four states. SetState then tweens the target widget's HSV toward that
 * state's Vector3 through TweenHsv and swaps the sprite name. OnInit must run before any tween: it
 * resolves tweenTarget, reads the widget's HSV as the Normal value and its sprite name as the
 * Normal sprite, and throws when the target has no UIWidget. Handlers call it lazily, with
 * mInitDone guarding repeats. Whether the button counts as enabled depends on its colliders as
 * well as the component.
 */
using System;
using Assets.Views.Base.Common.Animations.Tweens;
using UnityEngine;

namespace Assets.Views.Base.Common.Buttons
{
	/// <summary>
	///     Simple modification of UIButtonColor by setting Hue Shift
	/// </summary>
	[ExecuteInEditMode]
	[AddComponentMenu("Braredex/Buttons/Button HSV")]
	public class ButtonHsv : UIWidgetContainer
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
		/// <summary>
		/// When false, SetState copies the widget's current HueShift into the hue component of
		/// every target vector before tweening, so state changes keep the hue and move only
		/// saturation and brightness.
		/// </summary>
		public bool UpdateHueShift = true;

		/// <summary>
		/// Length of each state tween, passed straight to TweenHsv.Begin.
		/// </summary>
		public float duration = 0.1f;

		/// <summary>
		///     Object by what components will be tweened
		/// </summary>
		public GameObject tweenTarget;

		/// <summary>
		///     Settings for pressed state
		/// </summary>
		public Vector3 pressed = new Vector3(0f, 1.5f, 1.5f);

		/// <summary>
		///     Settings for hover state
		/// </summary>
		public Vector3 hover = new Vector3(0f, 1.2f, 1.2f);
		/// <summary>
		///     Settings for disabled state
		/// </summary>
		public Vector3 disabledHsv = new Vector3(0f, 0f, 1f);

		/// <summary>
		/// Sprite names per state; a null or empty name leaves the current sprite in place, because
		/// SetSprite skips it.
		/// </summary>
		public string hoverSprite;
		public string pressedSprite;
		public string disabledSprite;
		/// <summary>
		/// When true, each sprite swap also calls MakePixelPerfect on the sprite.
		/// </summary>
		public bool pixelSnap;
		#endregion

		#region Fields
		/// <summary>
		/// Widget HSV captured by OnInit; ResetDefaultColor restores the Normal target to it.
		/// </summary>
		protected Vector3 mStartingHsv;
		/// <summary>
		/// Target HSV for Normal. It starts equal to mStartingHsv and can be replaced through
		/// defaultHsv.
		/// </summary>
		protected Vector3 mDefaultHsv;
		protected bool mInitDone;
		protected UIWidget mWidget;
		/// <summary>
		/// Both are filled by OnInit. mSprite stays null when the widget is not a UISprite, which
		/// turns every sprite swap into a no-op.
		/// </summary>
		[NonSerialized]
		private string mNormalSprite;
		[NonSerialized]
		private UISprite mSprite;

		/// <summary>
		/// Last applied state; SetState tweens only when the requested state differs from it.
		/// </summary>
		protected State mState = State.Normal;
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
				SetState(value, false);
			}
		}

		public static UIButton current;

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
				if (!mInitDone)
					OnInit();
				mDefaultHsv = value;
				// Forcing mState to Disabled makes SetState see a change and restart the tween
				// toward the new default. From Normal, for example, mState becomes Disabled and
				// SetState(Normal) then tweens to the new value. When the button is already
				// Disabled, no tween starts, and Disabled uses disabledHsv anyway.
				State uiState = mState;
				mState = State.Disabled;
				SetState(uiState, false);
			}
		}

		public virtual bool isEnabled
		{
			get
			{
				if ( !enabled )
				{
					return false;
				}
				// Enabled needs the component enabled plus an enabled 3D collider or, failing
				// that, an enabled 2D collider; a button with no collider reads as disabled.
				var collider = GetComponent<Collider>();
				if ( collider && collider.enabled )
				{
					return true;
				}
				var collider2D = GetComponent<Collider2D>();
				return collider2D && collider2D.enabled;
			}
			set
			{
				// Toggles the first collider found and moves to Disabled or Normal. With no
				// collider it toggles the component itself instead, leaving the state change to
				// OnEnable and OnDisable.
				if ( isEnabled != value )
				{
					var unityEngineCollider = GetComponent<Collider>();
					if ( unityEngineCollider != null )
					{
						unityEngineCollider.enabled = value;
						SetState( ( !value ) ? State.Disabled : State.Normal, false );
					}
					else
					{
						var unityEngineCollider2D = GetComponent<Collider2D>();
						if ( unityEngineCollider2D != null )
						{
							unityEngineCollider2D.enabled = value;
							SetState( ( !value ) ? State.Disabled : State.Normal, false );
						}
						else
						{
							enabled = value;
						}
					}
				}
			}
		}

		#endregion

		public void ResetDefaultColor()
		{
			// Goes through the property rather than the field, so the tween restarts toward the
			// starting HSV.
			defaultHsv = mStartingHsv;
		}

		private void Awake()
		{
			if (!mInitDone)
				OnInit();
		}

		private void Start()
		{
			// A button that starts without an enabled collider snaps to Disabled with no tween.
			if (isEnabled)
			{
				return;
			}
			SetState( State.Disabled, true );
		}

		/// <summary>
		/// Main method, that should be used to change button state
		/// </summary>
		/// <param name="state"></param>
		/// <param name="instant"></param>
		public virtual void SetState( State state, bool instant )
		{
			if ( !mInitDone )
			{
				mInitDone = true;
				OnInit();
			}
			// Tweening runs only on a real state change, but the sprite switch below runs on every
			// call.
			if ( mState != state )
			{
				mState = state;
				if (!UpdateHueShift && mWidget)
				{
					mDefaultHsv.x =
					disabledHsv.x =
					pressed.x =
					hover.x = mWidget.HueShift;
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
					case State.Disabled:
						tweenHsv = TweenHsv.Begin( tweenTarget, duration, disabledHsv );
						break;
					default:
						tweenHsv = TweenHsv.Begin( tweenTarget, duration, mDefaultHsv );
						break;
				}
				// For an instant change the tween is set to its end value and disabled, so the HSV
				// lands at once; a null tween is skipped.
				if (instant && tweenHsv != null)
				{
					tweenHsv.value = tweenHsv.to;
					tweenHsv.enabled = false;
				}
			}

			// Normal restores the sprite name captured in OnInit.
			switch ( state )
			{
				case State.Normal:
					SetSprite( mNormalSprite );
					break;
				case State.Hover:
					SetSprite( hoverSprite );
					break;
				case State.Pressed:
					SetSprite( pressedSprite );
					break;
				case State.Disabled:
					SetSprite( disabledSprite );
					break;
			}
		}

		/// <summary>
		///     Normal background sprite.
		/// </summary>
		public string normalSprite
		{
			get
			{
				if ( !mInitDone )
				{
					OnInit();
				}
				return mNormalSprite;
			}
			set
			{
				// If the sprite is currently showing the old Normal sprite, the new name is shown
				// at once whatever the state, and the sprite is marked dirty. Otherwise the new
				// name is shown only while in Normal.
				if ( mSprite != null && !String.IsNullOrEmpty( mNormalSprite ) && mNormalSprite == mSprite.spriteName )
				{
					mNormalSprite = value;
					SetSprite( value );
					NGUITools.SetDirty( mSprite );
					return;
				}
				mNormalSprite = value;
				if ( mState == State.Normal )
				{
					SetSprite( value );
				}
			}
		}

		#region Methods

		protected virtual void OnInit()
		{
			mInitDone = true;
			// tweenTarget defaults to this object. The widget on it supplies the Normal HSV and,
			// if it is a UISprite, the Normal sprite name.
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
				// mInitDone is already true at this point, so later lazy calls do not retry after
				// this throw.
				throw new NullReferenceException( "Button must containe UIWidget" );
			}
			mSprite = mWidget as UISprite;
			if ( mSprite != null )
			{
				mNormalSprite = mSprite.spriteName;
			}
		}

		/// <summary>
		///     OnEnable event
		/// </summary>
		protected virtual void OnEnable()
		{
			// Once initialized, hover is re-derived from the input scheme: the selected object
			// under a controller, the hovered object under a mouse, otherwise Normal. An enabled
			// but uninitialized button does nothing here, while a disabled one snaps to Disabled.
			if ( isEnabled )
			{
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
					return;
				}
			}
			else
			{
				SetState( State.Disabled, true );
			}
		}

		/// <summary>
		///     OnDisable event
		/// </summary>
		protected virtual void OnDisable()
		{
			// Snaps to Normal, then resets any TweenHsv left on the target to the default HSV and
			// disables it. This still applies when the state was already Normal and SetState
			// changed nothing.
			if ( mInitDone && tweenTarget != null )
			{
				SetState( State.Normal, true );
				var tween = tweenTarget.GetComponent<TweenHsv>();
				if ( tween != null )
				{
					tween.value = mDefaultHsv;
					tween.enabled = false;
				}
			}
		}

		/// <summary>
		///     OnHover handler
		/// </summary>
		protected virtual void OnHover( bool isOver )
		{
			// Input is ignored while isEnabled is false, so a disabled button keeps its Disabled
			// look.
			if ( isEnabled )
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
		}

		/// <summary>
		///     Input event
		/// </summary>
		/// <param name="isPressed"></param>
		protected virtual void OnPress( bool isPressed )
		{
			// A press gives Pressed. A release gives Hover only if the touch is still on this
			// object and either the scheme is controller or, with a mouse, the pointer still
			// hovers it. Any other release gives Normal.
			if ( isEnabled && UICamera.currentTouch != null )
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
			// Only the object that took the press reacts to drags, so dragging across other
			// buttons does not light them.
			if ( !isEnabled || UICamera.currentTouch.pressed != gameObject )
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
			if ( !isEnabled || UICamera.currentTouch.pressed != gameObject )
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
			// Deselection always clears hover, but selection shows hover only under the controller
			// scheme; mouse hover arrives through OnHover.
			if ( isEnabled && ( !isSelected || UICamera.currentScheme == UICamera.ControlScheme.Controller ) &&
				 tweenTarget != null )
			{
				OnHover( isSelected );
			}
		}

		protected void SetSprite( string sp )
		{
			// Skips a missing sprite, an empty name or the name already shown, so repeated
			// SetState calls do not redo MakePixelPerfect.
			if ( mSprite != null && !String.IsNullOrEmpty( sp ) && mSprite.spriteName != sp )
			{
				mSprite.spriteName = sp;
				if ( pixelSnap )
				{
					mSprite.MakePixelPerfect();
				}
			}
		}
		#endregion
	}

}
