/*
 * Tweens the orthographic size of the Camera on the same GameObject between from and to. The
 * Camera and an optional CameraZoom are looked up lazily the first time value is used. Begin
 * starts a tween from the current size and, when a CameraZoom is present, passes it the target
 * zoom.
 */
using Assets.Views.NGUI.Extensions.Cameras;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Animations.Tweens
{
    [AddComponentMenu("Braredex/Tween/Tween Camera Zoom")]
    public class TweenCameraZoom : UITweener
    {
        public CameraZoom ZoomScript;

        public float from = 1.0f;
        public float to = 1.0f;

        private bool mCached;
        private Camera mCamera;
        private CameraZoom _zoomScript;

        void Cache()
        {
            // mCached is set before the Camera check, so only the first access throws; after that,
            // reads return 1 and writes do nothing.
            mCached = true;
            mCamera = GetComponent<Camera>();
            // _zoomScript comes from GetComponent on this GameObject; the public ZoomScript field
            // is not read here.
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
                if (!mCached)
                {
                    Cache();
                }

                if (mCamera != null)
                {
                    return mCamera.orthographicSize;
                }

                return 1f;
            }
            set
            {
                if (!mCached)
                {
                    Cache();
                }

                // Writes the size whenever a Camera is present.
                if (mCamera != null)
                {
                    mCamera.orthographicSize = value;
                }
            }
        }

        override protected void OnUpdate(float factor, bool isFinished)
        {
            // With from 1 and to 3, a factor of 0.5 gives a size of 2.
            this.value = Mathf.Lerp(this.from, this.to, factor);
        }

        static public TweenCameraZoom Begin(GameObject go, float duration, float zoom, AnimationCurve curve = null)
        {
            var comp = UITweener.Begin<TweenCameraZoom>(go, duration, curve);
            // Reading comp.value runs Cache, which fills _zoomScript before it is checked below.
            comp.from = comp.value;
            comp.to = zoom;

            // A zero or negative duration applies the end value at once and disables the tween.
            if (duration <= 0f)
            {
                comp.Sample(1f, true);
                comp.enabled = false;
            }

            if (comp._zoomScript != null)
                comp._zoomScript.PerformZoomChange(zoom);

            return comp;
        }

        [ContextMenu("Set 'From' to current value")]
        public override void SetStartToCurrentValue()
        {
            from = this.value;
        }

        [ContextMenu("Set 'To' to current value")]
        public override void SetEndToCurrentValue()
        {
            to = this.value;
        }

        [ContextMenu("Assume value of 'From'")]
        public void SetCurrentValueToStart()
        {
            this.value = from;
        }

        [ContextMenu("Assume value of 'To'")]
        public void SetCurrentValueToEnd()
        {
            this.value = to;
        }
    }
}
