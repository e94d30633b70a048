/*
 * Shrinks a camera's viewport rect to the vertical band that CropRect covers inside RootRect, so
 * the camera draws only over that widget's area. Exec does the work and then raises OnExecute. The
 * Execute field chooses which Unity callback runs Exec, and Custom leaves it to callers or the
 * context menu. During form animations ResetWidgetAfterExecution is hidden, and it is shown again
 * after the final Exec.
 */
using Assets.Views.Base.Common.Animations;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    public class CameraToWidgetResizer : MonoBehaviour, IAnimationFormHandler {
        public enum ExecuteOn {
            OnAwake,
            OnStart,
            OnEnable,
            OnUpdate,
            OnLateUpdate,
            WaitForEndOfFrameOnStart,
            WaitForEndOfFrameOnEnable,
            Custom
        }

        public Camera Camera;
        public UIRect CropRect;
        public UIRect RootRect;
        public ExecuteOn Execute = ExecuteOn.Custom;
        public bool CompensateScale = true;
        public UIWidget ResetWidgetAfterExecution;
        public event System.Action OnExecute;

        public bool IsInaccessible;

        [ContextMenu("Execute")]
        public void Exec () {
            // RootRect falls back to the UIPanel on CropRect's root, and that fallback stays
            // stored. IsInaccessible is true when either rect is missing, and Exec then does
            // nothing.
            IsInaccessible = !CropRect || !(RootRect = RootRect ?? CropRect.root.GetComponent<UIPanel>());

            if (IsInaccessible) {
                return;
            }
            var ui = Camera.GetComponent<UICamera>();
            if (ui) {
                ui.enabled = true;
            }
            // Heights are taken from corners 0 and 1 of each rect, so the names top and bottom
            // stand as written. Example: root y from 0 to 10 and crop y from 2 to 6 give topAdd 2,
            // a rect of y 0.2 and height 0.4, and an orthographicSize of 0.4.
            var panelTop = RootRect.worldCorners[0].y;
            var panelBottom = RootRect.worldCorners[1].y;
            var panelH = panelBottom - panelTop;

            var camBottom = CropRect.worldCorners[0].y;
            var camTop = CropRect.worldCorners[1].y;
            var camH = camTop - camBottom;
            var topAdd = camBottom - panelTop;
            var newY = topAdd / panelH;
            var newH = camH / panelH;
            Camera.orthographic = true;
            Camera.rect = new Rect(0, newY, 1, newH);
            // If the rect read back lies partly outside 0..1, the overhang is taken off the size.
            // Example: y -0.1 with height 0.4 gives add 0.1 and size 0.3.
            if (CompensateScale) {
                var r = Camera.rect;
                var below = r.y < 0;
                var above = r.y + r.height > 1;
                var add = 0f;
                if (below) {
                    add = Mathf.Abs(r.y);
                }
                else if (above) {
                    add = r.y + r.height - 1f;
                }
                Camera.orthographicSize = newH - add;
            }
            if (ResetWidgetAfterExecution) {
                // Re-anchoring runs after the camera changes, so the widget follows the new rect.
                ResetWidgetAfterExecution.UpdateAnchors();
            }
            if (OnExecute != null) {
                OnExecute();
            }
        }

        protected virtual void Awake () {
            if (Execute == ExecuteOn.OnAwake) {
                Exec();
            }
        }

        /// <summary>
        /// Start is a coroutine so the end-of-frame option can wait before Exec.
        /// </summary>
        protected virtual System.Collections.IEnumerator Start () {
            switch (Execute) {
                case ExecuteOn.WaitForEndOfFrameOnStart:
                    yield return new WaitForEndOfFrame();
                    Exec();
                    break;
                case ExecuteOn.OnStart:
                    Exec();
                    break;
            }
        }

        protected virtual void OnEnable () {
            switch (Execute) {
                case ExecuteOn.OnEnable:
                    Exec();
                    break;
                case ExecuteOn.WaitForEndOfFrameOnEnable:
                    StartCoroutine("WaitForEndOfFrameOnEnable");
                    break;
            }
        }

        protected System.Collections.IEnumerator WaitForEndOfFrameOnEnable () {
            yield return new WaitForEndOfFrame();
            Exec();
        }

        protected void Update () {
            if (Execute == ExecuteOn.OnUpdate) {
                Exec();
            }
        }

        protected void LateUpdate () {
            if (Execute == ExecuteOn.OnLateUpdate) {
                Exec();
            }
        }
        #region IAnimationFormHandler Methods

        /// <summary>
        /// The widget stays hidden while the animation runs and is shown again in EndAnimation
        /// after Exec.
        /// </summary>
        public void StartAnimation () {
            if (ResetWidgetAfterExecution) {
                ResetWidgetAfterExecution.alpha = 0;
            }
        }

        public void EndAnimation () {
            Exec();
            if (ResetWidgetAfterExecution) {
                ResetWidgetAfterExecution.alpha = 1;
            }
        }
        #endregion
    }
}
