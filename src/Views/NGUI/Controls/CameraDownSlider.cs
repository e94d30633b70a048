/*
 * Keeps a CameraSlider scrolled to the bottom of a list's content. Exec moves the camera to
 * proportion 1.0. It runs one frame after enabling, at the end of a form animation, and after a
 * ListUpdated event if the camera is then at or near the bottom. SetNewSettings retargets the
 * slider's widget and bounds, and moves the ListUpdated subscription to another list.
 */
using System.Collections;

using Assets.Dependencies.Utility;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base;
using Assets.Views.Base.Common.Animations;
using Assets.Views.Base.Common.Bindings;
using Assets.Views.Base.Common.Misc;


namespace Assets.Views.NGUI.Controls {
    /*===========================================================================*/
    public class CameraDownSlider : UnityEngine.MonoBehaviour, IAnimationFormHandler {

		#region Fields

		public CameraSlider Slider;
		public ContextListBinding ContextListBinding;
		[UnityEngine.Range(0.0f, 10.0f)]
		public float ScreensFromBottomToReset;

		#endregion

		#region Interface

		/// <summary>
		/// Unsubscribes from the previous list before switching, so the old list stops triggering
		/// scrolls. The source is subscribed without a check, so it must be non-null.
		/// </summary>
		public void SetNewSettings(ContextListBinding source, UIWidget widget) {
			Slider.ConstraintWidget = widget;
			Slider.DraggableCamera.rootForBounds = widget.transform;
			if (ContextListBinding) {
				ContextListBinding.ListUpdated -= OnItemsChange;
			}
			ContextListBinding = source;
			ContextListBinding.ListUpdated += OnItemsChange;
		}

		#endregion

        #region MonoBehaviour

        protected IEnumerator Start() {
            // When form animation is off, Exec runs here after three frames. Otherwise this class
            // scrolls from EndAnimation.
            if (!SingletonBehavior<AppViewBase>.Instance.Settings.EnableFormAnimation) {
                yield return null;
                yield return null;
                yield return null;
                Exec();
            }

            if (ContextListBinding) {
                // Removing before adding leaves a single subscription even if SetNewSettings
                // already attached this handler.
                ContextListBinding.ListUpdated -= OnItemsChange;
                ContextListBinding.ListUpdated += OnItemsChange;
            }
		}

		protected void OnDestroy() {
			if (ContextListBinding) {
				ContextListBinding.ListUpdated -= OnItemsChange;
			}
		}

		protected void OnEnable() {
			StartCoroutine("SliderCoroutine");
		}

		#endregion

		#region Protected

		protected IEnumerator SliderCoroutine() {
			yield return new UnityEngine.WaitForEndOfFrame();
			Exec();
		}

		#endregion

		#region Events

		private void OnItemsChange(SmartIEnumerable<IContext> changed) {
			if(!gameObject.activeInHierarchy) {
				return;
			}
			StartCoroutine("OnChangeCoroutine");
		}

		#endregion

		#region Protected

		protected IEnumerator OnChangeCoroutine() {
			yield return new UnityEngine.WaitForEndOfFrame();
			var camPos = Slider.CameraPosition;
			var bottom = Slider.BottomEdgeY;
			// Scrolls when the camera is below the lowest allowed centre, or within
			// ScreensFromBottomToReset camera heights above it. For example, with height 4,
			// setting 1.5 and bottom 0, camera y 5 gives 5 - 6 = -1 < 0, so it snaps down; y 7
			// gives 1 and stays.
			if(bottom > camPos.y || camPos.y - Slider.CameraHeight * ScreensFromBottomToReset < bottom) {
				Exec();
			}
		}

		#endregion

		#region Interface

		[UnityEngine.ContextMenu("Execute")]
		public void Exec() {
			if(Slider) {
				Slider.MoveProportionally(1.0f);
			}
		}

        public void StartAnimation() {}

	    public void EndAnimation() {
	        Exec();
	    }

        #endregion

    }
}
