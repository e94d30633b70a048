/*
 * Tints tweenTarget's material by writing a colour into ColorPropertyName for the Normal, Hover,
 * Pressed or Disabled state, driven by NGUI's OnHover, OnPress, OnDragOver, OnDragOut and OnSelect
 * messages. OnInit reads the starting colour from the shared material and marks init done only if
 * that property exists, and every entry point retries it until then. SetState writes only when the
 * state actually changes. Channels whose Update flag is off are first copied from the material
 * into all three stored colours, so only enabled channels change.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
	[ExecuteInEditMode]
	[AddComponentMenu("Braredex/Buttons/Native Unity RGBA Simple")]
	public class NativeUnityRgbaSimple : MonoBehaviour
	{
		public enum State
		{
			Normal,
			Hover,
			Pressed,
			Disabled,
		}

		public GameObject tweenTarget;

		/// <summary>
		/// The colour read at init. ResetDefaultColor restores defaultRgba to it.
		/// </summary>
		protected Vector4 mStartingRgba;
		protected Vector4 mDefaultRgba;
		protected bool mInitDone = false;
		protected State mState = State.Normal;
		public bool UpdateR = false;
		public bool UpdateG = false;
		public bool UpdateB = false;
		/// <summary>
		/// With only UpdateA on, the 1s here are replaced by the material's own channels, so hover
		/// changes alpha alone.
		/// </summary>
		public Vector4 hover = new Vector4(1 ,1 , 1, 0);
		public Vector4 pressed = new Vector4(1, 1,1, 0.3f);
		public bool UpdateA = true;
		public string ColorPropertyName = "_TintColor";

		public State state { get { return mState; } set { SetState(value, false); } }

		public Vector4 defaultRgba
		{
			get
			{
				if (!mInitDone) OnInit();
				return mDefaultRgba;
			}

			// Forcing mState to Disabled makes SetState see a change and write the new default. If
			// the state was already Disabled, SetState sees no change and nothing is written.
			set
			{
				if (!mInitDone) OnInit();

				mDefaultRgba = value;
				State before = mState;
				mState = State.Disabled;
				SetState(before, false);
			}
		}


		public void ResetDefaultColor()
		{
			defaultRgba = mStartingRgba;
		}

		void Awake () { if (!mInitDone) OnInit(); }
		void Start () { SetState(State.Normal, true); }

		public virtual void SetState (State newState, bool instant)
		{
			if (!mInitDone) OnInit();

			if (mState != newState)
			{
				mState = newState;

				Vector4 currentMaterialColor = new Vector4(-1f, -1f, -1f, -1f);
				// Renderer.material gives this renderer its own material instance, so tinting
				// doesn't alter other users of the shared material.
				var material = tweenTarget.GetComponent<Renderer>().material;

				if (!material)
					return;

				// The -1 sentinel stays when the property is missing, and the method then returns
				// with mState updated but no colour written.
				if(material.HasProperty(ColorPropertyName))
					currentMaterialColor = material.GetVector(ColorPropertyName);

				if (currentMaterialColor.x<0.0f)
				{
					return;
				}

				// Example: with only UpdateA on and the material at (0.2, 0.4, 0.6, 1), hover (1,
				// 1, 1, 0) becomes (0.2, 0.4, 0.6, 0). These writes persist in the stored fields.
				if (!UpdateR)
				{
					mDefaultRgba.x = pressed.x = hover.x = currentMaterialColor.x;
				}
				if (!UpdateG)
				{
					mDefaultRgba.y = pressed.y = hover.y = currentMaterialColor.y;
				}
				if (!UpdateB)
				{
					mDefaultRgba.z = pressed.z = hover.z = currentMaterialColor.z;
				}
				if (!UpdateA)
				{
					mDefaultRgba.w = pressed.w = hover.w = currentMaterialColor.w;
				}

				switch (mState)
				{
				case State.Hover:  material.SetColor(ColorPropertyName, hover); break;
				case State.Pressed:  material.SetColor(ColorPropertyName, pressed); break;
				// Disabled shows the default colour too.
				default: material.SetColor(ColorPropertyName, mDefaultRgba); break; //default and disabled
				}

			}
		}

		/// <summary>
		/// Falls back to this object as the target. If there is no renderer, shared material or
		/// property, mInitDone stays false and later calls retry.
		/// </summary>
		public virtual void OnInit ()
		{
			if (tweenTarget == null) tweenTarget = gameObject;
			if (tweenTarget.GetComponent<Renderer>() && tweenTarget.GetComponent<Renderer>().sharedMaterial &&
				tweenTarget.GetComponent<Renderer>().sharedMaterial.HasProperty(ColorPropertyName))
			{
				mInitDone = true;
				mDefaultRgba = (tweenTarget.GetComponent<Renderer>().sharedMaterial.GetColor(ColorPropertyName));
				mStartingRgba = mDefaultRgba;
			}
		}

		/// <summary>
		/// Re-syncs with the current pointer hover or controller selection, and only after init has
		/// succeeded.
		/// </summary>
		protected virtual void OnEnable ()
		{
			if (mInitDone)
			{
				if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
					OnHover(UICamera.selectedObject == gameObject);
				else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse)
					OnHover(UICamera.hoveredObject == gameObject);
				else SetState(State.Normal, false);
			}
		}

		protected virtual void OnHover (bool isOver)
		{
			if (!mInitDone) OnInit();

			if (tweenTarget != null) SetState(isOver ? State.Hover : State.Normal, false);
		}

		protected virtual void OnPress (bool isPressed)
		{
			// On release over this object, it returns to Hover under the controller scheme, or
			// under the mouse scheme while still hovered; otherwise it goes to Normal.
			if (UICamera.currentTouch == null) return;

			if (!mInitDone) OnInit();

			if (tweenTarget != null)
			{
				if (isPressed) SetState(State.Pressed, false);
				else if (UICamera.currentTouch.current == gameObject)
				{
					if (UICamera.currentScheme == UICamera.ControlScheme.Controller) SetState(State.Hover, false);
					else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject == gameObject)
						SetState(State.Hover, false);
					else SetState(State.Normal, false);
				}
				else SetState(State.Normal, false);
			}
		}

		protected virtual void OnDragOver ()
		{
			// Only a drag that started on this object presses it again.
			if (UICamera.currentTouch.pressed == gameObject)
			{
				if (!mInitDone) OnInit();

				if (tweenTarget != null) SetState(State.Pressed, false);
			}
		}

		protected virtual void OnDragOut ()
		{
			if (UICamera.currentTouch.pressed != gameObject) return;

			if (!mInitDone) OnInit();

			if (tweenTarget != null) SetState(State.Normal, false);
		}

		protected virtual void OnSelect (bool isSelected)
		{
			// Deselection always clears hover, while selection counts as hover only under the
			// controller scheme.
			if (!isSelected || UICamera.currentScheme == UICamera.ControlScheme.Controller)
				if (tweenTarget != null) OnHover(isSelected);
		}
	}
}
