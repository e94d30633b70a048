/*
 * Animates a form's camera with its TweenPosition and can block input on every UICamera while it
 * does. Start gathers the tweener, the camera animation controller, the forms layer size and the
 * UICamera, resets the camera's local position and registers OnFinishAnim as the tween's finish
 * callback. Animation waits one frame, then tweens toward EndPosition with the configured duration
 * and curve.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.Views.Base.Common.Animations;
using UnityEngine;


namespace Assets.Views.NGUI.Extensions.Animations
{
    public class NguiAnimationFormController : AnimationFormController
    {
        private UICamera _currentCamera;
        private TweenPosition _tweener;

        private readonly List<UICamera> _disabledCams = new List<UICamera>();

        public bool CameraActive
        {
            get { return _currentCamera.cachedCamera.enabled; }
            set { _currentCamera.cachedCamera.enabled = value; }
        }

        protected override float Duration
        {
            get { return _tweener.duration; }
        }

        /// <summary>
        /// Each missing component logs an error and returns before the remaining setup, leaving
        /// later fields unset. The UIRoot is only checked for presence.
        /// </summary>
        public void Start () {
            var uiRoot = GetComponentInParent<UIRoot>();
            if (uiRoot == null)
            {
                Debug.LogError("UIRoot not found");
                return;
            }

            _tweener = GetComponent<TweenPosition>();
            if (_tweener == null)
            {
                Debug.LogError("TweenPosition not found");
                return;
            }

            CameraAnimation = GetComponent<CameraAnimationController>();
            if (CameraAnimation == null)
            {
                Debug.LogError("CameraAnimationController not found");
                return;
            }

            Sides = AppViewModel.Layers.GetRootSize(LayerId.Forms);
            _currentCamera = GetComponent<UICamera>();
            _currentCamera.transform.localPosition = Vector3.zero;
            _tweener.SetOnFinished(OnFinishAnim);
        }

        /// <summary>
        /// false records every registered UICamera and disables it. true re-enables the recorded
        /// cameras that still exist and forgets all of them.
        /// </summary>
        public override void SetClickActive(bool value)
        {
            if (value)
            {
                foreach (var cam in _disabledCams)
                {
                    if (cam)
                    {
                        cam.enabled = true;
                    }
                }

                _disabledCams.Clear();
            }
            else
            {
                for (int i = 0; i < UICamera.list.size; ++i)
                {
                    _disabledCams.Add(UICamera.list.buffer[i]);
                }

                foreach (var cam in _disabledCams)
                {
                    cam.enabled = false;
                }

            }
        }

        protected override IEnumerator Animation()
        {
            yield return null;
            // Starts a tween from the current position to EndPosition, using the stored duration
            // and curve.
            TweenPosition.Begin(gameObject, _tweener.duration, EndPosition, _tweener.animationCurve);
        }
    }
}
