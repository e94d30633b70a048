/*
 * After enable, waits some frames, resets the scroll view position, waits again, then grows
 * EmptyWidget so the container fills at least the panel's view height. With
 * SubscibeOnContainerChanges and both widgets set, the run starts on each container size change
 * instead, and EmptyWidget is first shrunk to 2×2. Only one run is active at a time, and disabling
 * stops it.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Views.Base.Common.BindingListeners
{
    public class ScrollViewDelayUpdater : MonoBehaviour
    {
        public UIScrollView ScrollView;
        public UIWidget Container;
		public UIWidget EmptyWidget;
        public bool SubscibeOnContainerChanges;

        /// <summary>
        /// True while UpdateScrollView runs, so extra triggers are ignored.
        /// </summary>
        private bool _coroutineInited;

        /// <summary>
        /// Frame counts: each yield of null waits one frame, first before ResetPosition, then
        /// before measuring heights.
        /// </summary>
        public int UpdateDelay = 2;
        public int HeightUpdateDelay = 4;

        protected void OnEnable()
        {
            if (this.ScrollView == null)
            {
                return;
            }

            if (this.Container != null && this.EmptyWidget != null && this.SubscibeOnContainerChanges)
            {
                this.Container.OnSizeChanged += this.InitCoroutine;

				this.EmptyWidget.SetDimensions(2, 2);
            }
            else
            {
                this.InitCoroutine();
            }
		}

        protected void OnDisable()
        {
            this.StopAllCoroutines();
            if (this.Container != null && this.EmptyWidget != null && this.SubscibeOnContainerChanges)
            {
                this.Container.OnSizeChanged -= this.InitCoroutine;
            }

            this._coroutineInited = false;
        }

        private void InitCoroutine()
        {
            if (this._coroutineInited)
            {
                return;
            }

            this._coroutineInited = true;
            this.StartCoroutine(this.UpdateScrollView());
        }

        private IEnumerator UpdateScrollView()
        {
            for (var i = 0; i < this.UpdateDelay; ++i)
            {
                yield return null;
            }

            this.ScrollView.ResetPosition();

            for (var i = 0; i < this.HeightUpdateDelay; ++i)
            {
                yield return null;
            }

            // Cleared before the height step, so a later trigger can start a new run.
            this._coroutineInited = false;

            if (this.Container == null || this.EmptyWidget == null)
            {
                yield break;
            }

            var targetHeight = this.ScrollView.panel.GetViewSize();
            // A view height of 900 and container height of 700 give 200, so an EmptyWidget 2 high
            // becomes 202; a container taller than the view leaves it unchanged.
            var heightDiff = targetHeight.y - this.Container.height;

            if (heightDiff < 0)
            {
                yield break;
            }

            var height = this.EmptyWidget.height + heightDiff;

            this.EmptyWidget.SetDimensions(2, (int)height);
        }
    }
}
