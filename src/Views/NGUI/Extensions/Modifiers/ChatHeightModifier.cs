/*
 * Moves a chat panel vertically when the on-screen keyboard height changes, listening to the
 * keyboard input only while enabled. Each change first snaps any running spring to its target and
 * stops camera dragging. It then converts the pixel height to UI-root units and subtracts the
 * offset container's height. Finally it shifts the transform by that amount, one way on show and
 * the opposite way on hide.
 */
using Assets.Views.NGUI.Extensions.Cameras;
using Assets.Views.NGUI.Extensions.UI;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Modifiers {
    public class ChatHeightModifier : MonoBehaviour {
        
        public AndroidKeyboardInput Input;
        public UIInput UiInput;
        public UIWidget OffsetContainer;
        public System.Collections.Generic.List<GameObject> IosColliderDummies;
        public Transform Transform;
        public SpringPosition Spring;
        public DraggableCamera DraggableCamera;

        public void OnEnable() {
            if (Input) {
                Input.OnKeyboardSizeChanged += OnSizeChange;
            }
        }

        public void OnDisable() {
            if (Input) {
                Input.OnKeyboardSizeChanged -= OnSizeChange;
            }
        }
        
        private void OnSizeChange(int height) {
            if (Spring && Spring.enabled) {
                // Jumping to the spring's target before disabling it makes the shift start from
                // the resting position instead of a point mid-animation.
                Transform.localPosition = new Vector3(Transform.localPosition.x, Spring.target.y, Transform.localPosition.z);
                Spring.enabled = false;
            }
            if (DraggableCamera) {
                DraggableCamera.StopDragByConstrain();
            }
            var root = Base.Common.ScreenManager.FindUiRoot().activeHeight;
            // Converts screen pixels to UI units: with activeHeight 1280 on a 640-pixel-tall
            // screen, a 300-pixel keyboard becomes 600.
            height = (int) (root / NGUITools.screenSize.y * height);
            // Once a show has set Locked, every further change is ignored while it stays set, and
            // a zero height after scaling moves nothing.
            if (!Input || height == 0 || Input.Locked) return;
            var show = Input.IsShow;
            if (show) {
                Input.Locked = true;
            }
            var offset = OffsetContainer ? OffsetContainer.height : 0;
            height -= offset;
            // Show lowers y by the adjusted height and hide raises it by the same amount, so a
            // show followed by a matching hide returns to the start.
            var signedHeight = show ? height : -height;
            var pos = Transform.localPosition;
            Transform.localPosition = new Vector3(pos.x, pos.y - signedHeight, pos.z);
        }
    }
}
