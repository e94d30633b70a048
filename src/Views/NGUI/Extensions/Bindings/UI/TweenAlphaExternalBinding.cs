/*
 * Shows a bound boolean through the alpha of the activity target, going to To for true and to From
 * for false.
 */
using Assets.Views.NGUI.Extensions.Bindings.UI.Activity;

using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    public class TweenAlphaExternalBinding : ActivityExternalBinding
    {
        /// <summary>
        /// Picks which direction animates; the other direction stops any running tweener and sets
        /// the alpha at once.
        /// </summary>
        public TweenMode Mode;

        public float From;
        public float To;
        public float Duration;

        public enum TweenMode
        {
            ForwardOnly,
            BackwordOnly,
            Both
        }

        protected override void ApplyNewValue(bool newValue)
        {
            if (ActivityTarget != null)
            {
                SetAlpha(newValue);
            }
            else
            {
                Debug.LogWarning("ActivityTarget not found", gameObject);
            }
        }

        [ContextMenu("Test")]
        protected void SetAlpha(bool newValue)
        {
            // For example, ForwardOnly with false or BackwordOnly with true takes this instant
            // path.
            if ((newValue && Mode == TweenMode.BackwordOnly) ||
                (!newValue && Mode == TweenMode.ForwardOnly))
            {
                var tween = Target.GetComponent<UITweener>();

                if (tween)
                {
                    tween.Stop();
                }

                var widget = Target.GetComponent<UIWidget>();

                if (widget)
                {
                    widget.alpha = newValue ? To : From;
                }
            }
            else
            {
                // Tweens to the target alpha over Duration seconds.
                TweenAlpha.Begin(Target, Duration, newValue ? To : From);
            }
        }
    }
}
