/*
 * On each true value of the bound boolean, tweens the height of Widget to TargetHeight, then after
 * DisplayDuration seconds tweens it back to StartHeight. False values do nothing. Widget must be
 * assigned in the inspector, or OnAwake throws.
 */
using System;
using System.Collections;
using Assets.Views.Base.Common.Bindings;

using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [Serializable]
    [AddComponentMenu("Braredex/Binding/Tween Appearance Binding")]
    public class TweenAppearanceBinding : BooleanBinding
    {
        public float AnimationDuration;
        public int TargetHeight;
        public int StartHeight;
        public UIWidget Widget;
        public int DisplayDuration;

        protected override void OnAwake()
        {
            base.OnAwake();

            if (Widget == null)
            {
                throw new System.Exception("UIWidget wasn't found (TweenAppearanceBinding)");
            }
        }

        protected override void ApplyNewValue(bool newValue)
        {
            if (!newValue)
            {
                return;
            }

            SetStartValues();
        }

        private void SetStartValues()
        {
            if (Widget == null)
            {
                return;
            }

            StartAppearAnimation();
        }

        private void StartAppearAnimation()
        {
            TweenHeight.Begin(Widget, AnimationDuration, TargetHeight);
            // Each true value starts a further coroutine, and earlier ones keep running, so each
            // one fires its own shrink tween.
            StartCoroutine(StartDiappearAnimation(DisplayDuration));
        }

        private IEnumerator StartDiappearAnimation(float waitTime)
        {
            // DisplayDuration is an int converted to float seconds; the wait counts from the start
            // of the grow tween.
            yield return new WaitForSeconds(waitTime);

            TweenHeight.Begin(Widget, AnimationDuration, StartHeight);
        }
    }
}
