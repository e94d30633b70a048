/*
 * Animates the inherited slider toward a bound value instead of jumping to it. SetValue records
 * TargetValue and restarts the ReachValue coroutine, which moves the slider by Step each frame
 * until it lands on the target. Enabling the component first empties the slider, so it climbs from
 * zero to the current target.
 */
#region

using System;
using System.Collections;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

#endregion

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Bindings/Animated Slider Binding")]
    internal class AnimatedSliderBinding : NguiSliderBinding
    {
        #region Variables

        [Range(float.Epsilon, 0.1f)] public float Step = 0.01f;

        protected float TargetValue;

        #endregion

        #region Overrides of Binding

        protected override void OnEnabled()
        {
            base.OnEnabled();

            if (UiSliderReceiver)
            {
                UiSliderReceiver.value = 0f;
            }

            StartCoroutine("ReachValue");
        }

        protected override void SetValue(double val)
        {
            if (UiSliderReceiver == null) return;

            TargetValue = (float) val;

            // Stopping by name before restarting keeps a single stepping loop, and the new run
            // starts from wherever the slider currently sits.
            StopCoroutine("ReachValue");
            StartCoroutine("ReachValue");
        }

        protected void ApplyValue(double val)
        {
            if (UiSliderReceiver == null) return;

            if (StopValue != 1)
            {
                // The stop marker is a fraction of Max, e.g. StopValue 30 with Max 120 gives 0.25;
                // a StopValue of exactly 1 clears it to 0.
                UiSliderReceiver.StopPosition = StopValue / Max;
            }
            else
            {
                UiSliderReceiver.StopPosition = 0;
            }

            UiSliderReceiver.value = (float) val;
        }

        #endregion

        protected IEnumerator ReachValue()
        {
            while (Math.Abs(TargetValue - UiSliderReceiver.value) > 0)
            {
                var diff = TargetValue - UiSliderReceiver.value;

                // With Step 0.01, going from 0 to 0.5 takes about 50 frames; the last gap no
                // larger than Step is closed by snapping to TargetValue, so the steps do not
                // overshoot.
                if (Math.Abs(diff) > Step)
                {
                    UiSliderReceiver.value += Step*Math.Sign(diff);
                    yield return null;
                }
                else
                {
                    UiSliderReceiver.value = TargetValue;
                    yield break;
                }
            }
        }
    }
}
