/*
 * Picks the parent scroll view's content pivot from the height of this object's widget: on each
 * size change, content no taller than the panel is aligned to the top, taller content to the
 * bottom, and the scroll view is reset. Awake throws unless it finds a parent UIScrollView, a
 * UIWidget and a VirtualLayoutController with a Bottom pivot.
 */
using JetBrains.Annotations;

using UnityEngine;

namespace Assets.Views.Base.Common.Layouts.Virtual
{
    public class VirtualLayoutNotFitHelper : MonoBehaviour
    {
        private UIScrollView _scrollView;
        private UIWidget _widget;
        [UsedImplicitly] private VirtualLayoutController _vlController;

        protected virtual void Awake()
        {
            // Without a parent no fields are set and no handler is attached, so the pivot logic
            // never runs.
            if (transform.parent == null)
                return;

            _scrollView = transform.parent.GetComponent<UIScrollView>();
            if (_scrollView == null)
                throw new global::System.InvalidOperationException("Cant find UIScrollView component on parent");

            _widget = GetComponent<UIWidget>();
            if (_widget == null)
                throw new global::System.InvalidOperationException("Cant find UIWidget component");

            _vlController = GetComponent<VirtualLayoutController>();
            if (_vlController == null)
                throw new global::System.InvalidOperationException("Cant find VirtualLayoutController component");

            if (_vlController.LayoutPivot != VirtualLayoutController.ControlsLayoutPivot.Bottom)
                throw new global::System.InvalidOperationException("Componen requires VirtualLayoutController::LayoutPivot == Bottom");

            _widget.OnSizeChanged += Widget_OnSizeChanged;
        }

        protected virtual void Widget_OnSizeChanged()
        {
            ProcessPivotPosition();
        }

        protected virtual void ProcessPivotPosition()
        {
            // Checked again because the controller's pivot can be changed after Awake.
            if (_vlController.LayoutPivot != VirtualLayoutController.ControlsLayoutPivot.Bottom)
                return;

            if (_scrollView.panel == null)
                return;

            // A zero height is ignored. For example, a widget 300 high in a panel 500 high gets
            // TopLeft, and one 800 high gets BottomLeft.
            if (_widget.height != 0)
            {
                if (_widget.height <= _scrollView.panel.height)
                {
                    _scrollView.contentPivot = UIWidget.Pivot.TopLeft;
                    _scrollView.ResetPosition();
                }
                else
                {
                    _scrollView.contentPivot = UIWidget.Pivot.BottomLeft;
                    _scrollView.ResetPosition();
                }
            }
        }
        /// <summary>
        /// Detaches the size handler that Awake attached.
        /// </summary>
        protected void OnDestroy()
        {
            if (_widget != null)
                _widget.OnSizeChanged -= Widget_OnSizeChanged;
        }
    }
}
