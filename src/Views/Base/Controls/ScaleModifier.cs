/*
 * Shrinks a target widget so it fits inside the widget on this object, along one or both axes, and
 * never enlarges it past scale 1. Enabling subscribes Refresh to size changes of the target and
 * the container, so the scale is recomputed whenever either one resizes; disabling removes those
 * handlers. Subclasses change which widgets take part by overriding GetWidgets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    [RequireComponent(typeof(UIWidget))]
    public class ScaleModifier : MonoBehaviour
    {
        public const float MaxValue = 1.0f;

        public bool RefreshOnStart;
        public UIWidget Target;
        public Directions Direction;

        public enum Directions
        {
            Vertical,
            Horizontal,
            Both
        }

        float _scaleValue;
        UIWidget _container;
        /// <summary>
        /// Resolved on first use and then cached; RequireComponent keeps a UIWidget on this object.
        /// </summary>
        UIWidget Container { get { return _container ?? (_container = GetComponent<UIWidget>()); } }
        /// <summary>
        /// Both Start and OnEnable call Subscribe, and this flag stops the handlers from being
        /// added twice; OnDisable clears it.
        /// </summary>
        bool _isSubscribed;

        public float ScaleValue
        {
            get { return _scaleValue; }
            // Clamps only from above, so a container larger than the target gives 1, and smaller
            // ratios pass through unchanged.
            set { _scaleValue = value > MaxValue ? MaxValue : value; }
        }

        public virtual void Start()
        {
            Subscribe();
            if (RefreshOnStart)
            {
                Refresh();
            }
        }

        public void OnEnable()
        {
            Subscribe();
            Refresh();
        }

        public void OnDisable()
        {
            Unsubscribe();
            _isSubscribed = false;
        }

        [ContextMenu("Execute")]
        public void Execute()
        {
            Refresh();
        }

        protected virtual void Subscribe()
        {
            if (_isSubscribed) { return; }
            foreach (var widget in GetWidgets())
            {
                if (widget == null) { continue; }
                widget.OnSizeChanged += Refresh;
                Container.OnSizeChanged += Refresh;
            }
            _isSubscribed = true;
        }

        protected virtual void Unsubscribe()
        {
            foreach (var widget in GetWidgets())
            {
                if (widget == null) { continue; }
                widget.OnSizeChanged -= Refresh;
                Container.OnSizeChanged -= Refresh;
            }
        }

        protected virtual void Refresh()
        {
            ScaleValue = CalculateScaleValue(Target);
            SetScale(Target);
        }

        protected void SetScale(UIWidget widget)
        {
            if (widget == null) { return; }
            // Applies the ratio equally on all three axes, then invalidates the widget so its
            // drawing is refreshed.
            widget.transform.localScale = new Vector3(ScaleValue, ScaleValue, ScaleValue);
            widget.Invalidate(true);
        }

        /// <summary>
        /// Returns container size divided by widget size; for Both, the smaller ratio wins.
        /// Example: a 300x200 container and a 600x100 widget give 0.5 and 2, so the result is 0.5.
        /// A null widget gives 1.
        /// </summary>
        protected float CalculateScaleValue(UIWidget widget)
        {
            if (widget == null) { return MaxValue; }
            var value = MaxValue;
            switch (Direction)
            {
                case Directions.Horizontal:
                    value = (float)Container.width / widget.width;
                    break;
                case Directions.Vertical:
                    value = (float)Container.height / widget.height;
                    break;
                case Directions.Both:
                    var xValue = (float)Container.width / widget.width;
                    var yValue = (float)Container.height / widget.height;
                    value = xValue > yValue ? yValue : xValue;
                    break;
            }
            return value;
        }

        protected virtual IEnumerable<UIWidget> GetWidgets()
        {
            yield return Target;
        }
    }
}
