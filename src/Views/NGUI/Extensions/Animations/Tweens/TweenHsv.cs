/*
 * Tweens the Hsv vector of the UIWidget on the same GameObject, blending each component linearly
 * between from and to. The widget is found the first time value is used. Begin starts a tween from
 * the widget's current value and, for a zero or negative duration, jumps straight to the target.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Animations.Tweens
{
    [AddComponentMenu("Braredex/Tween/Tween HSV")]
    public class TweenHsv : UITweener
    {
        /// <summary>
        /// Both ends default to (0, 1, 1), so an unedited tween keeps the value constant.
        /// </summary>
        public Vector3 from = new Vector3(0, 1f, 1f);
        public Vector3 to = new Vector3(0, 1f, 1f);

        private bool mCached;
        private UIWidget mWidget;

        void Cache()
        {
            // The flag is set before the check, so a missing widget throws only once; after that,
            // reads return UIGeometry.HSVzero and writes are ignored.
            mCached = true;
            mWidget = GetComponent<UIWidget>();

            if (mWidget == null)
            {
                throw new System.NullReferenceException("GameObject must containe UIWidget");
            }
        }

        public Vector3 value
        {
            get
            {
                if (!mCached)
                {
                    Cache();
                }

                if (mWidget != null)
                {
                    return mWidget.Hsv;
                }

                return UIGeometry.HSVzero;
            }
            set
            {
                if (!mCached)
                {
                    Cache();
                }

                if (mWidget != null)
                {
                    mWidget.Hsv = value;
                }
            }
        }

        override protected void OnUpdate(float factor, bool isFinished)
        {
            // From (0, 1, 1) to (0.2, 0.5, 1), a factor of 0.5 gives (0.1, 0.75, 1).
            this.value = Vector3.Lerp(from, to, factor);
        }

        static public TweenHsv Begin(GameObject go, float duration, Vector3 hsv)
        {
            TweenHsv comp = UITweener.Begin<TweenHsv>(go, duration);
            comp.from = comp.value;
            comp.to = hsv;

            if (duration <= 0f)
            {
                comp.Sample(1f, true);
                // The end value has already been applied by Sample, so the tweener is switched off
                // and does not run.
                comp.enabled = false;
            }
            return comp;
        }

        [ContextMenu("Set 'From' to current value")]
        public override void SetStartToCurrentValue()
        {
            from = value;
        }

        [ContextMenu("Set 'To' to current value")]
        public override void SetEndToCurrentValue()
        {
            to = value;
        }

        [ContextMenu("Assume value of 'From'")]
        void SetCurrentValueToStart()
        {
            value = from;
        }

        [ContextMenu("Assume value of 'To'")]
        void SetCurrentValueToEnd()
        {
            value = to;
        }
    }
}
