/*
 * A UITweener that animates an orthographic camera's size between from and to. The Camera and an
 * optional CameraZoom on the same object are looked up once, lazily, on first access to value.
 * Begin adds or reuses the tweener on a GameObject, starts from the current size, and also tells
 * the CameraZoom component the target zoom.
 */
using Assets.Views.Base.Common.Cameras;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations.Tweens
{
    [AddComponentMenu("Braredex/Tween/Tween Camera Zoom")]
    public class TweenCameraZoom : UITweener
    {
        public float from = 1f;
        public float to = 1f;
        public CameraZoom ZoomScript;

        private bool mCached;
        private Camera mCamera;
        private CameraZoom _zoomScript;

        /// <summary>
        /// Throws when the object has no Camera. mCached is set first, so a later access does not
        /// retry the lookup, and the getter then returns 1.
        /// </summary>
        private void Cache()
        {
            mCached = true;
            mCamera = GetComponent<Camera>();
            _zoomScript = GetComponent<CameraZoom>();
            if (mCamera == null)
            {
                throw new System.NullReferenceException("GameObject must containe Camera component");
            }
        }

        public float value
        {
            get
            {
                if (!mCached) Cache();
                if (mCamera != null)
                {
                    return mCamera.orthographicSize;
                }
                return 1;
            }
            set
            {
                if (!mCached) Cache();
                // The size is written whenever a Camera is present.
                if (mCamera != null)
                {
                    mCamera.orthographicSize = value;
                }
            }
        }

        /// <summary>
        /// For example, going from 5 to 3 at factor 0.5 writes a size of 4.
        /// </summary>
        protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

        static public TweenCameraZoom Begin(GameObject go, float duration, float zoom, AnimationCurve curve = null)
        {
            TweenCameraZoom comp = Begin<TweenCameraZoom>(go, duration, curve);
            comp.from = comp.value;
            comp.to = zoom;

            // A duration of zero or less applies the final size at once and disables the tweener.
            if (duration <= 0f)
            {
                comp.Sample(1f, true);
                comp.enabled = false;
            }
            // _zoomScript is filled because reading comp.value above already ran Cache.
            if (comp._zoomScript != null)
            {
                comp._zoomScript.PerformZoomChange(zoom);
            }
            return comp;
        }

        [ContextMenu("Set 'From' to current value")]
        public override void SetStartToCurrentValue() { from = value; }

        [ContextMenu("Set 'To' to current value")]
        public override void SetEndToCurrentValue() { to = value; }

        [ContextMenu("Assume value of 'From'")]
        public void SetCurrentValueToStart() { value = from; }

        [ContextMenu("Assume value of 'To'")]
        public void SetCurrentValueToEnd() { value = to; }
    }
}
