/*
 * Shrinks a target widget to fit inside the UIWidget on the same GameObject, along one axis or
 * both, and never scales it above 1. The fit ratio is the container size divided by the target
 * size, written as a uniform localScale. Refresh runs on Start, on enable, from the Execute
 * context-menu command, when the container or any widget from GetWidgets changes size, and when
 * the Binding reports a processed value. It also runs in edit mode. Subclasses override GetWidgets
 * and Refresh to change which widgets take part.
 */
using System.Collections.Generic;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.NGUI.Extensions;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(UIWidget))]
    public class ScaleModifier : MonoBehaviour
    {
        public const float MaxValue = 1.0f;

        public enum Directions
        {
            Vertical,
            Horizontal,
            Both
        }

        public UIWidget Target;
        public Directions Direction;
        public BaseBinding Binding;

        private float _scaleValue;
        public float ScaleValue
        {
            get { return _scaleValue; }
            // Values above 1 are clamped, so a container larger than the target leaves the target
            // at its natural size; values below 1 pass through unchanged.
            set { _scaleValue = value > MaxValue ? MaxValue : value; }
        }

        private UIWidget _container;

        private bool _started;

        private UIWidget Container
        {
            // Looked up once on first use and cached.
            get { return _container ?? (_container = GetComponent<UIWidget>()); }
        }

        public virtual void Start()
        {
            // Handlers are first attached in Start. OnDisable removes them, and OnEnable attaches
            // them again once Start has run.
            Subscribe();
            _started = true;
            Refresh();
        }

        public void OnEnable()
        {
            // Unity calls OnEnable before Start on first activation, so subscribing here at that
            // point would attach every handler twice.
            if (_started)
                Subscribe();
            Refresh();
        }

        public void OnDisable()
        {
            Unsubscribe();
        }

        [ContextMenu("Execute")]
        public void Execute()
        {
            Refresh();
        }

        protected virtual void Subscribe()
        {       
            foreach (var widget in GetWidgets())
            {
                // Casting a UnityEngine.Object to bool is Unity's existence check, so destroyed
                // widgets are skipped as well as null ones.
                if (!(bool) widget)
                    continue;
                widget.OnSizeChanged += Refresh;
                // The container handler is added once per live widget; Unsubscribe removes it the
                // same number of times, so the counts stay balanced.
                Container.OnSizeChanged += Refresh;
            }
            if ((bool)Binding)
            {
                Binding.OnBindingValueProcessed += Refresh;
            }
           
        }

        protected virtual void Unsubscribe()
        {
            foreach (var widget in GetWidgets())
            {
                if (widget == null)
                    continue;
                widget.OnSizeChanged -= Refresh;
                Container.OnSizeChanged -= Refresh;
            }
            if ((bool)Binding)
            {
                Binding.OnBindingValueProcessed -= Refresh;
            }

        }

        protected virtual void Refresh()
        {
            ScaleValue = CalculateScaleValue(Target);
            SetScale(Target);
        }

        protected void SetScale(UIWidget widget)
        {
            if (widget == null)
                return;
            widget.transform.localScale = new Vector3(ScaleValue, ScaleValue, ScaleValue);
            widget.Invalidate(true);
        }

        protected float CalculateScaleValue(UIWidget widget)
        {
            // A missing widget yields 1, which leaves a shared minimum unchanged.
            if(widget == null)
                return MaxValue;
            float scale = MaxValue;
            switch (Direction)
            {
                case Directions.Horizontal:
                    // Sizes are cast to float so the ratio is not truncated; 300 over 400 gives
                    // 0.75 rather than 0.
                    scale = (float) Container.width/(float) widget.width;
                    break;
                case Directions.Vertical:
                    scale = (float) Container.height/(float) widget.height;
                    break;
                case Directions.Both:
                    float horizontalScale = (float) Container.width/(float) widget.width;
                    float verticalScale = (float) Container.height/(float) widget.height;
                    // The smaller ratio fits both ways: a 400x300 container and an 800x200 widget
                    // give 0.5 and 1.5, so 0.5.
                    scale = horizontalScale > verticalScale ? verticalScale : horizontalScale;
                    break;
            }
            return scale;
        }

        protected virtual IEnumerable<UIWidget> GetWidgets()
        {
            // The default set is just Target, which may be null; Subscribe and Unsubscribe skip it
            // then.
            yield return  Target;
        }
    }
}
