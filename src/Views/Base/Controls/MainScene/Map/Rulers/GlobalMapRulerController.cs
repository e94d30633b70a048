/*
 * Draws a ruler of numbered cells along one edge of the global map that follows the scroll view's
 * position and zoom. Enabling binds to the map's scroll controller and subscribes to its drag
 * events. UpdateRuler then lays out pooled GlobalMapRulerItem children, and Update repeats it
 * while the view is being dragged. Each update fades the ruler in, and a DelayedHide coroutine
 * fades it out HideDelay seconds after dragging stops. Items dropped from the layout are
 * deactivated and kept in _cache for reuse instead of being destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Rulers
{
    public class GlobalMapRulerController : MonoBehaviour
    {
        /// <summary>
        /// Spare cells added before the first visible cell and again after the last one, so the
        /// strip extends past both ends of the container.
        /// </summary>
        private const int ExtraItems = 2;
        public UIWidget Container;
        public GameObject Template;
        public TargetProperty Type;
        public float LabelVisibilityOffset;
        public TweenAlpha Tween;
        public float HideDelay = 3.0f;

        private bool _dragging;
        private bool _visible;

        private GlobalMapContext.GlobalMapStates _globalMapCurrentState;
        private GlobalMapScrollViewController _controller;

        /// <summary>
        /// _cache holds inactive items waiting for reuse. _items holds the active ones, where the
        /// index i decides both an item's position and its label.
        /// </summary>
        protected readonly List<GlobalMapRulerItem> _cache = new List<GlobalMapRulerItem>();
        protected readonly List<GlobalMapRulerItem> _items = new List<GlobalMapRulerItem>();
        private float _scale = 1.0f;

        public enum TargetProperty
        {
            X,
            Y
        }

        /// <summary>
        /// The ruler starts fully transparent and stays so until Show plays Tween forward.
        /// </summary>
        protected void Start()
        {
            Container.alpha = 0f;
        }

        protected void OnEnable()
        {
            SetController(MainSceneView.Modules.Map.Controller);
        }

        protected void OnDisable()
        {
            UnsubscribeController();
        }

        /// <summary>
        /// Unsubscribes from the previous controller before replacing it, so drag handlers are not
        /// left attached there. It then redraws with the last stored map state.
        /// </summary>
        public void SetController(GlobalMapScrollViewController controller)
        {
            UnsubscribeController();
            _controller = controller;
            SubscribeController();
            UpdateRuler(_globalMapCurrentState);
        }

        /// <summary>
        /// Ignores changes under 0.0001 so float noise does not resize every item. Only widths
        /// change here; positions change on the next UpdateRuler.
        /// </summary>
        public void UpdateScale(float scale)
        {
            if (Mathf.Abs(scale - _scale) < 0.0001f)
            {
                return;
            }

            _scale = scale;

            foreach (var item in _items)
            {
                item.UpdateScale(_scale);
            }
        }

        public void UpdateRuler(GlobalMapContext.GlobalMapStates globalMapState)
        {
            // Stored before the early return so that Update and SetController can later redraw
            // with the latest state.
            _globalMapCurrentState = globalMapState;

            if (_controller == null || !gameObject.activeInHierarchy || !gameObject.activeSelf)
            {
                return;
            }

            Show();
            // Coroutines are started and stopped by name, because StopCoroutine with a string only
            // stops coroutines started with that same string. The pending hide is rescheduled only
            // when not dragging, so the ruler stays shown for the whole drag.
            StopCoroutine("DelayedHide");

            if (!_dragging)
            {
                StartCoroutine("DelayedHide");
            }

            // The view's local position is negated to give the map offset along the axis chosen by
            // Type.
            float target = 0;

            switch (Type)
            {
                case TargetProperty.X:
                    target = -_controller.View.transform.localPosition.x;
                    break;
                case TargetProperty.Y:
                    target = -_controller.View.transform.localPosition.y;
                    break;
            }

            float realLocalPosition = target / _scale - Container.width / 2.0f;

            // cellCount holds the width of one cell in pixels, the same value
            // GlobalMapRulerItem.UpdateScale gives Width. Example: with cellCount 100,
            // Container.width 400 and realLocalPosition 250, localPosition is 50, labelValue is 2
            // - 2 = 0 and itemCount is 400 / 100 + 4 = 8.
            int cellCount = (int) (GlobalMapUtils.CellSize / _scale);

            int localPosition = (int) realLocalPosition % cellCount;

            int labelValue = (int) (realLocalPosition / cellCount) - ExtraItems;

            int itemCount = Container.width / cellCount + ExtraItems + ExtraItems;

            EnsureItemsCount(itemCount);

            // Outside Normal mode, each label is scaled by the ratio CellSize / MapTowerCellSize.
            var multiplier = globalMapState == GlobalMapContext.GlobalMapStates.Normal ? 1 : GlobalMapUtils.CellSize / GlobalMapUtils.MapTowerCellSize;

            for (var i = 0; i < _items.Count; ++i)
            {
                var item = _items[i];
                // Each item is shifted left by ExtraItems cells, by the sub-cell remainder and by
                // half its width. In the example above, item 0 lands at (0 - 2) * 100 - 50 - 50 =
                // -300 with label 0, and item 2 lands at -100 with label 2.
                var itemPosition = (i - ExtraItems) * item.Width - localPosition - item.Width / 2.0f;

                item.transform.localPosition = new Vector2(itemPosition, item.transform.localPosition.y);
                item.Value = (labelValue + i) * multiplier;

                var pos = itemPosition + item.Width / 2f;
                // A label shows only when the item's centre lies strictly between
                // LabelVisibilityOffset and the container width. In the example, item 0 has its
                // centre at -250 and stays hidden.
                item.LabelVisible = pos > LabelVisibilityOffset && pos < Container.width;
            }
        }

        private void ScrollViewOnDragFinished()
        {
            // The flag is cleared even when the object is inactive, so a later UpdateRuler can
            // schedule a hide again.
            _dragging = false;

            if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
            {
                return;
            }

            StopCoroutine("DelayedHide");
            StartCoroutine("DelayedHide");
        }

        private void ScrollViewOnDragStarted()
        {
            _dragging = true;
        }

        protected void Update()
        {
            if (_controller && _controller.isViewDragMove)
            {
                UpdateRuler(_globalMapCurrentState);
            }
        }

        /// <summary>
        /// Trims surplus items from the end first, then fills from the cache or from Template, so
        /// the active list ends with exactly count items.
        /// </summary>
        private void EnsureItemsCount(int count)
        {
            while (_items.Count > count)
            {
                RemoveItem(_items.Count - 1);
            }

            while (_items.Count < count)
            {
                InstantiateItem();
            }
        }

        /// <summary>
        /// Reuses the most recently cached item when one exists, and otherwise adds a child built
        /// from Template. Either way the current scale is applied, because a pooled item may still
        /// be sized for an older scale.
        /// </summary>
        protected GlobalMapRulerItem InstantiateItem()
        {
            GlobalMapRulerItem item;

            if (_cache.Count == 0)
            {
                var gameObject = NGUITools.AddChild(this.gameObject, Template);
                item = gameObject.GetComponent<GlobalMapRulerItem>();
            }
            else
            {
                var itemIndex = _cache.Count - 1;
                item = _cache[itemIndex];
                _cache.RemoveAt(itemIndex);
                item.gameObject.SetActive(true);
            }

            item.UpdateScale(_scale);

            _items.Add(item);
            return item;
        }

        protected void RemoveItem(int index)
        {
            var item = _items[index];
            _items.RemoveAt(index);
            item.gameObject.SetActive(false);
            _cache.Add(item);
        }

        protected void RemoveItem(GlobalMapRulerItem item)
        {
            // The Unity null check also rejects destroyed items.
            if (!item)
            {
                return;
            }

            var index = _items.IndexOf(item);
            RemoveItem(index);
        }

        private void Show()
        {
            // The _visible guards stop Tween from being replayed when the ruler is already in the
            // requested state.
            if (_visible)
            {
                return;
            }

            _visible = true;
            Tween.PlayForward();
        }

        private void Hide()
        {
            if (!_visible)
            {
                return;
            }

            _visible = false;
            Tween.PlayReverse();
        }

        private IEnumerator DelayedHide()
        {
            // A negative HideDelay turns off auto-hiding, so the ruler stays visible after it is
            // shown.
            if (HideDelay < 0)
            {
                yield break;
            }

            yield return new WaitForSeconds(HideDelay);
            Hide();
        }

        protected void SubscribeController()
        {
            // With no controller nothing is subscribed, and UnsubscribeController likewise does
            // nothing, so either may run before a controller is set.
            if (_controller == null)
            {
                return;
            }

            _controller.DragStarted += ScrollViewOnDragStarted;
            _controller.DragFinished += ScrollViewOnDragFinished;
        }

        protected void UnsubscribeController()
        {
            if (_controller == null)
            {
                return;
            }

            _controller.DragStarted -= ScrollViewOnDragStarted;
            _controller.DragFinished -= ScrollViewOnDragFinished;
        }
    }
}
