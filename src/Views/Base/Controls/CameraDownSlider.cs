/*
 * Keeps a CameraSlider's camera pinned to the bottom of a list by calling Exec, which moves the
 * camera to proportion 1, the lowest allowed position. Exec runs after the form animation ends, or
 * three frames after Start when form animation is off, and at the end of the frame on each enable.
 * When the bound ContextListBinding raises ListUpdated, the camera snaps to the bottom only if it
 * is already within ScreensFromBottomToReset camera heights of that edge. SetNewSettings moves
 * both the slider bounds and the list subscription to another page.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    public class CameraDownSlider : MonoBehaviour, Common.Animations.IAnimationFormHandler {
        public CameraSlider Slider;
        public Common.Bindings.ContextListBinding ContextListBinding;

        [Range(0f, 10f)]
        public float ScreensFromBottomToReset;

        /// <summary>
        /// The old binding is unsubscribed before the swap, so lists that are no longer shown stop
        /// moving the camera.
        /// </summary>
        public void SetNewSettings (Common.Bindings.ContextListBinding source, UIWidget widget) {
            Slider.ConstraintWidget = widget;
            Slider.DraggableCamera.rootForBounds = widget.transform;
            if (ContextListBinding) {
                ContextListBinding.ListUpdated -= OnItemsChange;
            }
            ContextListBinding = source;
            ContextListBinding.ListUpdated += OnItemsChange;
        }

        protected System.Collections.IEnumerator Start () {
            // With form animation on, EndAnimation makes this first Exec call instead of this
            // wait.
            if (!Common.Misc.SingletonBehavior<AppViewBase>.Instance.Settings.EnableFormAnimation) {
                yield return null;
                yield return null;
                yield return null;
                Exec();
            }
            // Subscribes here and in SetNewSettings; removing first keeps a single subscription
            // when both run for the same binding.
            if (ContextListBinding) {
                ContextListBinding.ListUpdated -= OnItemsChange;
                ContextListBinding.ListUpdated += OnItemsChange;
            }
        }

        protected void OnDestroy () {
            if (ContextListBinding) {
                ContextListBinding.ListUpdated -= OnItemsChange;
            }
        }

        protected void OnEnable () {
            // Coroutines here are started by name, so SliderCoroutine and OnChangeCoroutine must
            // keep these names.
            StartCoroutine("SliderCoroutine");
        }

        protected System.Collections.IEnumerator SliderCoroutine () {
            yield return new WaitForEndOfFrame();
            Exec();
        }

        void OnItemsChange (Dependencies.Utility.SmartIEnumerable<ViewModel.Base.Common.Contextes.Core.IContext> changed) {
            // A coroutine cannot start on an inactive GameObject, so list changes made while
            // hidden are dropped; OnEnable snaps to the bottom anyway.
            if (!gameObject.activeInHierarchy) {
                return;
            }
            StartCoroutine("OnChangeCoroutine");
        }

        protected System.Collections.IEnumerator OnChangeCoroutine () {
            yield return new WaitForEndOfFrame();

            var camPos = Slider.CameraPosition;
            var bottom = Slider.BottomEdgeY;
            // Worked example: BottomEdgeY 2, CameraHeight 4, ScreensFromBottomToReset 1.5; camera
            // y 7 gives 7 - 6 = 1 < 2 and snaps, while camera y 9 gives 3 and stays, so a reader
            // scrolled far up is not pulled down.
            if (bottom > camPos.y || camPos.y - Slider.CameraHeight * ScreensFromBottomToReset < bottom) {
                Exec();
            }
        }
        
        [ContextMenu("Execute")]
        public void Exec () {
            if (Slider) {
                Slider.MoveProportionally(1);
            }
        }

        #region Common.Animations.IAnimationFormHandler Methods

        public void StartAnimation () { }

        public void EndAnimation () { Exec(); }

        #endregion
    }
}
