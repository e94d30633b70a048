/*
 * Tints a renderer's material color property like a button, switching between Normal, Hover,
 * Pressed and Disabled in response to NGUI hover, press, drag and select events. OnInit reads the
 * starting color from the target's shared material and marks init done only when that property
 * exists, so the handlers keep calling it until it succeeds. SetState reads the live material
 * color and copies each channel whose Update flag is off into the default, hover and pressed
 * colors. As a result, only flagged channels change, and by default that is alpha alone.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions {
    [AddComponentMenu("Braredex/Buttons/Native Unity RGBA Simple")]
    [ExecuteInEditMode]
    public class NativeUnityRgbaSimple : MonoBehaviour {
        
        public enum State {
            Normal,
            Hover,
            Pressed,
            Disabled,
        }
        
        public GameObject tweenTarget; 

        /// <summary>
        /// With only UpdateA set, hover drives the tint's alpha to 0 and pressed drives it to 0.3,
        /// keeping the material's RGB.
        /// </summary>
        public Vector4 hover = new Vector4(1f, 1f, 1f, 0f);
        public Vector4 pressed = new Vector4(1f, 1f, 1f, 0.3f);
        protected Vector4 mStartingRgba;
        protected Vector4 mDefaultRgba;
        protected bool mInitDone = false;
        protected State mState = State.Normal;
        public bool UpdateR;
        public bool UpdateG;
        public bool UpdateB;
        public bool UpdateA = true;
        /// <summary>
        /// Shader property that is both read and written; a target whose shared material lacks it
        /// never completes init.
        /// </summary>
        public string ColorPropertyName = "_TintColor";

        /// <summary>
        /// Current button state. Setting this value will update the button.
        /// </summary>

        public State state {
            get {
                return mState;
            }
            set {
                SetState(value, false);
            }
        }

        /// <summary>
        /// Button's normal color.
        /// </summary>

        public Vector4 defaultRgba {
            get {
                if (!mInitDone) OnInit();
                return mDefaultRgba;
            }
            set {
                if (!mInitDone) OnInit();
                mDefaultRgba = value;
                // Setting mState to Disabled makes SetState see a change, so the current state is
                // reapplied with the new default; when the current state is already Disabled, the
                // reapply is skipped.
                var current = mState;
                mState = State.Disabled;
                SetState(current, false);
            }
        }

        public void ResetDefaultColor() {
            defaultRgba = mStartingRgba;
        }

        private void Awake() {
            if (!mInitDone) OnInit();
        }

        private void Start() {
            // mState starts as Normal, so this call changes nothing unless a different state was
            // set before Start.
            SetState(State.Normal, true);
        }

        public virtual void SetState(State newState, bool instant) {
            if (!mInitDone) OnInit();
            // Only a real state change touches the material, so repeated events with the same
            // state do nothing.
            if (mState != newState) {
                mState = newState;
                // A negative sentinel means the color could not be read, and the material is then
                // left alone; mState has already been updated by this point.
                var color = new Vector4(-1, -1, -1, -1);
                // Reading Renderer.material gives this renderer its own material instance,
                // separate from the shared material that OnInit reads.
                var material = tweenTarget.GetComponent<Renderer>().material;
                if (!material) return;
                    
                if (material.HasProperty(ColorPropertyName)) 
                    color = material.GetVector(ColorPropertyName);
                if (color.x < 0)
                    return;

                // Example: with only UpdateA on and a material color of (0.2, 0.4, 0.6, 1), hover
                // becomes (0.2, 0.4, 0.6, 0) and pressed becomes (0.2, 0.4, 0.6, 0.3). These
                // copies are stored in the fields, so unflagged channels follow the material on
                // each change.
                if (!UpdateR) {
                    mDefaultRgba.x = pressed.x = hover.x = color.x;
                }
                if (!UpdateG) {
                    mDefaultRgba.y = pressed.y = hover.y = color.y;
                }
                if (!UpdateB) {
                    mDefaultRgba.z = pressed.z = hover.z = color.z;
                }
                if (!UpdateA) {
                    mDefaultRgba.w = pressed.w = hover.w = color.w;
                }
                switch (mState) {
                    case State.Hover:
                        material.SetColor(ColorPropertyName, hover);
                        break;
                    case State.Pressed:
                        material.SetColor(ColorPropertyName, pressed);
                        break;
                    // Normal and Disabled both use the default color.
                    default:
                        material.SetColor(ColorPropertyName, mDefaultRgba);
                        break;
                }
            } 
        }
        
        public virtual void OnInit() {
            if (tweenTarget == null)
                tweenTarget = gameObject;
            if (tweenTarget.GetComponent<Renderer>() != null && tweenTarget.GetComponent<Renderer>().sharedMaterial != null
                && tweenTarget.GetComponent<Renderer>().sharedMaterial.HasProperty(ColorPropertyName)) {
                mInitDone = true;
                mDefaultRgba = tweenTarget.GetComponent<Renderer>().sharedMaterial.GetColor(ColorPropertyName);
                mStartingRgba = mDefaultRgba;
            }
        }

        protected virtual void OnEnable() {
            if (mInitDone) {
                // On re-enable, the state is synced to the input scheme: controller selection or
                // mouse hover chooses Hover or Normal, and any other scheme resets to Normal.
                if (UICamera.currentScheme == UICamera.ControlScheme.Controller) {
                    OnHover(UICamera.selectedObject == gameObject);
                } else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse) {
                    OnHover(UICamera.hoveredObject == gameObject);
                } else {
                    SetState(State.Normal, false);
                }
            }
        }

        protected virtual void OnHover(bool isOver) {
            if (!mInitDone) OnInit();
            if (tweenTarget != null) {
                SetState(isOver ? State.Hover : State.Normal, false);
            }
        }

        protected virtual void OnPress(bool isPressed) {
            if (UICamera.currentTouch != null) {
                if (!mInitDone) OnInit();
                if (tweenTarget != null) {
                    // Releasing on this same object returns to Hover under a controller, or under
                    // a mouse still over it; any other release gives Normal.
                    if (isPressed) {
                        SetState(State.Pressed, false);
                    } else if (UICamera.currentTouch.current == gameObject) {
                        if (UICamera.currentScheme == UICamera.ControlScheme.Controller) {
                            SetState(State.Hover, false);
                        } else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject == gameObject) {
                            SetState(State.Hover, false);
                        } else {
                            SetState(State.Normal, false);
                        }
                    } else {
                        SetState(State.Normal, false);
                    }
                }
            }
        }

        protected virtual void OnDragOver() {
            // Only the object that started the press reacts to drags passing over it or out of it.
            if (UICamera.currentTouch.pressed == gameObject) {
                if (!mInitDone) OnInit();
                if (tweenTarget != null) {
                    SetState(State.Pressed, false);
                }
            }
        }

        protected virtual void OnDragOut() {
            if (UICamera.currentTouch.pressed != gameObject) return;
            if (!mInitDone) OnInit();
            if (tweenTarget != null) {
                SetState(State.Normal, false);
            }
        }

        protected virtual void OnSelect(bool isSelected) {
            // Deselection always drops to Normal through OnHover, while selection shows Hover only
            // under the controller scheme.
            if (!isSelected || UICamera.currentScheme == UICamera.ControlScheme.Controller) {
                if (tweenTarget != null) {
                    OnHover(isSelected);
                }
            }
        }
    }
}
