/*
 * Resets a UIScrollView a few frames after enabling, then pads a filler widget so the container
 * reaches the panel's view height. The wait runs as one coroutine guarded by _coroutineInited.
 * With SubscibeOnContainerChanges set, the coroutine starts on the container's size change instead
 * of on enable.
 */
using UnityEngine;
using System.Collections;

namespace Assets.Views.NGUI.Extensions.BindingListeners {
    public class ScrollViewDelayUpdater : MonoBehaviour {
        public UIScrollView ScrollView;
        public UIWidget Container;
        public UIWidget EmptyWidget;
        public bool SubscibeOnContainerChanges = false;

        public int UpdateDelay = 2;
        public int HeightUpdateDelay = 4;

        private bool _coroutineInited;

        protected void OnEnable() {
            if (ScrollView == null)
                return;

            if (Container != null && EmptyWidget != null && SubscibeOnContainerChanges) {
                Container.OnSizeChanged += InitCoroutine;
                EmptyWidget.SetDimensions(2, 2);
            } else {
                InitCoroutine();
            }
        }

        protected void OnDisable() {
            StopAllCoroutines();
            // Cleared so the next enable can start a fresh coroutine after StopAllCoroutines has
            // cut one short.
            _coroutineInited = false;
            if (Container != null && EmptyWidget != null && SubscibeOnContainerChanges) {
                Container.OnSizeChanged -= InitCoroutine;
            }
        }

        private void InitCoroutine() {
            if (_coroutineInited)
                return;
            _coroutineInited = true;
            StartCoroutine(UpdateScrollView());
        }

        private IEnumerator UpdateScrollView() {
            for (var i = 0; i < UpdateDelay; i++) {
                yield return null;
            }
            ScrollView.ResetPosition();
            for (var i = 0; i < HeightUpdateDelay; i++) {
                yield return null;
            }
            _coroutineInited = false;

            if (Container == null || EmptyWidget == null)
                yield break;

            var targetHeight = ScrollView.panel.GetViewSize();
            var heightDiff = targetHeight.y - Container.height;

            if (heightDiff < 0)
                yield break;

            // Example: a view height of 600 and a container of 450 give a difference of 150, so a
            // filler 2 high becomes 152; a container taller than the view leaves the filler as is.
            var height = EmptyWidget.height + heightDiff;
            EmptyWidget.SetDimensions(2, (int)height);
        }
    }
}
