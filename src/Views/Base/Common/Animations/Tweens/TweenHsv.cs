/*
 * A UITweener that animates the Hsv vector of an NGUI UIWidget on the same object. The widget is
 * found once, on first access to value, and a missing widget throws. Begin starts from the
 * widget's current Hsv and targets the given one.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Animations.Tweens
{
    [AddComponentMenu("Braredex/Tween/Tween HSV")]
    public class TweenHsv : UITweener
    {
        /// <summary>
        /// Vector3.Lerp interpolates each component of these vectors separately and linearly.
        /// </summary>
        public Vector3 from = new Vector3(0, 1, 1);
        public Vector3 to = new Vector3(0, 1, 1);

        bool mCached = false;
        UIWidget mWidget;
        void Cache()
        {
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
                if (!mCached) Cache();
                if (mWidget != null)
                {
                    return mWidget.Hsv;
                }
                return UIGeometry.HSVzero;
            }
            set
            {
                if (!mCached) Cache();
                if (mWidget != null)
                {
                    mWidget.Hsv = value;
                }
            }
        }
        protected override void OnUpdate(float factor, bool isFinished)
        {
            // For example, from (0, 1, 1) to (0.5, 1, 0) at factor 0.5 gives (0.25, 1, 0.5).
            value = Vector3.Lerp(from, to, factor);
        }
        static public TweenHsv Begin(GameObject go, float duration, Vector3 hsv)
        {
            TweenHsv comp = Begin<TweenHsv>(go, duration, null);
            comp.from = comp.value;
            comp.to = hsv;

            // A duration of zero or less jumps to the target Hsv and disables the tweener.
            if (duration <= 0f)
            {
                comp.Sample(1f, true);
                comp.enabled = false;
            }
            return comp;
        }
        [ContextMenu("Set 'From' to current value")]
        public override void SetStartToCurrentValue() { from = value; }
        [ContextMenu("Set 'To' to current value")]
        public override void SetEndToCurrentValue() { to = value; }
        /// <summary>
        /// These context-menu helpers copy values between the stored endpoints and the widget's
        /// current Hsv without tweening.
        /// </summary>
        [ContextMenu("Assume value of 'From'")]
        void SetCurrentValueToStart() { value = from; }
        [ContextMenu("Assume value of 'To'")]
        void SetCurrentValueToEnd() { value = to; }
    }
}
