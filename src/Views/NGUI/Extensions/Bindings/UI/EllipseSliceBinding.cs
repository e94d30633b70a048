/*
 * Draws a fill level from a float progress between 0 and 1. ApplyNewProgress turns a progress into
 * MainWidget's height and vertical position and into Slice's scale and position, with Slice sized
 * like a circle cut across at that height. Update keeps the drawing in step with the inspector
 * Progress. A bound property is either drawn at once or, with Animate, approached by Step per
 * frame through ReachValue.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

#endregion

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Bindings/Ellispe Slice Binding")]
    public class EllipseSliceBinding : Binding
    {
        #region Variables

        public UIWidget MainWidget;
        public UIWidget Slice;

        public int YOffset;

        [Range(0, 1)]
        public float Progress;
        [Range(float.Epsilon, 0.1f)]
        public float Step = 0.01f;
        [Range(0, 1)]
        public float YScaleFactor = 0.7f;
        public bool Animate;
        public bool DontMoveMainWidget;

        private Vector2 _scale;
        protected Property<float> ProgressProperty;

        protected UIWidget Widget;
        protected int ParentHeight;
        protected float TargetProgress;

        #endregion

        #region Overrides of Binding

        protected override void OnAwake()
        {
            base.OnAwake();
            Widget = GetComponent<UIWidget>();
            // ParentHeight keeps the full height read here, because ApplyNewProgress later
            // overwrites MainWidget.height with a fraction of it.
            ParentHeight = MainWidget.height;
        }

        public void Update()
        {
            // Without animation the target follows Progress, so edits to Progress in the inspector
            // are drawn directly.
            if (!Animate)
            {
                TargetProgress = Progress;
            }

            // Redraws whenever nothing is bound or Progress differs from the bound value, which
            // during animation is every frame.
            if (ProgressProperty == null || Math.Abs(Progress - ProgressProperty.Value) > double.Epsilon)
            {
                ApplyNewProgress(Progress);
            }

            // While animating, Progress also steps toward TargetProgress here, by one Step per
            // frame.
            if(Animate && Math.Abs(TargetProgress - Progress) > Step)
            {
                Progress += Step  * (TargetProgress > Progress ? 1 : -1);
            }
        }

        protected override void OnEnabled()
        {
            base.OnEnabled();
            // The scale is read on enable and used to place MainWidget; drawing at zero makes the
            // fill start empty, unless a bound value is shown without animation.
            _scale = MainWidget.transform.localScale;
            ApplyNewProgress(ProgressProperty != null && !Animate ? ProgressProperty.Value : 0);
        }
        
        protected override void Bind()
        {
            Widget = GetComponent<UIWidget>();
            if (Widget == null) throw new NullReferenceException("Widget is not found");
            var property = FindProperty(Path);
            if (property == null) return;
            if (!property.TryGetProperty(out ProgressProperty))
            {
                // A missing path is tolerated, but a path whose property is not a float throws.
                throw new NullReferenceException("Property is not found");
            }
            property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref ProgressProperty);
        }

        protected override void OnChange()
        {
            if (ProgressProperty == null)
            {
                return;
            }
            if (Animate)
            {
                SetNewTargetValue(ProgressProperty.Value);
            }
            else
            {
                ApplyNewProgress(ProgressProperty.Value);
            }
            base.OnChange();
        }
        #endregion

        private void SetNewTargetValue(float newProgress)
        {
            TargetProgress = newProgress;

            StopCoroutine("ReachValue");
            StartCoroutine("ReachValue");
        }

        private void ApplyNewProgress(float newProgress)
        {
            Progress = newProgress;
            // Worked with ParentHeight 200 and progress 0.25: x = -0.5, width = sqrt(0.75) ≈ 0.87,
            // yScale = 0.75·cos(-π/4) ≈ 0.53, then 0.53·0.7 + 0.3 ≈ 0.67 with the default
            // YScaleFactor, yOffset = -50 and MainWidget.height = 50. At 0 and 1 the width is 0
            // and yScale drops to 1 - YScaleFactor; at 0.5 the width is 1.
            float x = newProgress * 2 - 1;
            var width = (float)Math.Sqrt(1 - x * x);
            float yScale = (float)((1 - newProgress) * Math.Cos((newProgress * 2 - 1) * 0.5 * Math.PI));
            yScale = yScale * YScaleFactor + (1 - YScaleFactor);
            var yOffset = ParentHeight * (newProgress - 0.5f);
            if (Slice)
            {
                Slice.transform.localScale = new Vector3(width, yScale, Slice.transform.localScale.z);
                Slice.transform.localPosition = new Vector3(Slice.transform.localPosition.x, yOffset + YOffset, Slice.transform.localPosition.z);
            }
            // The cast truncates, e.g. 200 × 0.333 = 66.6 gives 66.
            MainWidget.height = (int)(ParentHeight * newProgress);

            // Lowers MainWidget by half the scaled parent height times the empty fraction, from
            // -H·scale.y/2 at progress 0 up to 0 at progress 1.
            if(!DontMoveMainWidget)
            MainWidget.transform.localPosition = new Vector3(MainWidget.transform.localPosition.x, -ParentHeight*_scale.y/2 * (1 - newProgress));
        }

        protected IEnumerator ReachValue()
        {
            if(!Animate)
            {
                TargetProgress = Progress;
            }
            // When Animate is off the target was just reset to Progress, so the loop is skipped
            // and only the final redraw runs; otherwise, with Step 0.01, going from 0 to 0.3 takes
            // about 30 frames.
            while (Math.Abs(TargetProgress - Progress) > 0)
            {
                var diff = TargetProgress - Progress;
                if (Animate && Math.Abs(diff) > Step)
                {
                    Progress += Step * Math.Sign(diff);
                }
                else
                {
                    Progress = TargetProgress;
                }
                ApplyNewProgress(Progress);
                yield return null;
            }
            ApplyNewProgress(TargetProgress);
        }
    }
}
