/*
 * When the bound UIInput reports a show with a true flag, asks the current Android activity for
 * its keyboard helper through JNI and calls its SetCaretToEnd method. A false flag does nothing,
 * and the handler is subscribed only between OnEnable and OnDisable.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Modifiers {
    public class InputCaretPositionModifier : MonoBehaviour {

        public UIInput UiInput;

        public void OnEnable() {
            if (UiInput) {
                UiInput.OnShowHide += OnShowHide;
            }
        }

        public void OnDisable() {
            if (UiInput) {
                UiInput.OnShowHide -= OnShowHide;
            }
        }

        private static void OnShowHide(bool down) {
            if (!down) return;
            using (var unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                using (var activity = unityClass.GetStatic<AndroidJavaObject>("currentActivity")) {
                    using (var helper = activity.Call<AndroidJavaObject>("GetKeyboardHelper")) {
                        helper.Call("SetCaretToEnd");
                    }
                }
            }
        }
    }
}
