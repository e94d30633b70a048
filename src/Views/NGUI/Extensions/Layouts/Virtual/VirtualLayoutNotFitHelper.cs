/*
 * Keeps a bottom-pivoted scroll view's content pivot in step with this widget's height. On each
 * size change it picks TopLeft when the content fits the panel and BottomLeft otherwise, then
 * resets the scroll view. Unlike the controller's own check, it does not depend on a switch flag
 * or a relayout in progress.
 */
using System;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Layouts.Virtual
{
    public class VirtualLayoutNotFitHelper : MonoBehaviour
    {
        private UIScrollView _scrollView;
        private UIWidget _widget;

        private VirtualLayoutController _vlController;

        /// <summary>
        /// Without a parent, setup is skipped and no handler is attached. Otherwise, a missing
        /// component or a pivot other than Bottom throws.
        /// </summary>
        protected virtual void Awake()
        {
            if (transform.parent == null)
            {
                return;
            }

            _scrollView = transform.parent.GetComponent<UIScrollView>();
            if (_scrollView == null)
            {
                throw new InvalidOperationException("Cant find UIScrollView component on parent");
            }

            _widget = GetComponent<UIWidget>();
            if (_widget == null)
            {
                throw new InvalidOperationException("Cant find UIWidget component");
            }

            _vlController = GetComponent<VirtualLayoutController>(); 
            if (_vlController == null)
            {
                throw new InvalidOperationException("Cant find VirtualLayoutController component");
            }

            if (_vlController.LayoutPivot != VirtualLayoutController.ControlsLayoutPivot.Bottom)
            {
                throw new InvalidOperationException("Componen requires VirtualLayoutController::LayoutPivot == Bottom");
            }

            _widget.OnSizeChanged += Widget_OnSizeChanged;
        }

        protected virtual void Widget_OnSizeChanged()
        {
            ProcessPivotPosition();
        }

        /// <summary>
        /// Rechecked here because LayoutPivot is a public field that can change after Awake. For
        /// example, a widget 300 high in a 500 panel gets TopLeft; a height of 0 changes nothing.
        /// </summary>
        protected virtual void ProcessPivotPosition()
        {
            if (_vlController.LayoutPivot != VirtualLayoutController.ControlsLayoutPivot.Bottom)
            {
                return;
            }

            if (_scrollView.panel == null)
            {
                return;
            }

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
        /// Detaches the handler attached in Awake, if setup ran.
        /// </summary>
        protected void OnDestroy()
        {
            if (null != _widget)
            {
                _widget.OnSizeChanged -= Widget_OnSizeChanged;
            }
        }
    }
}
