/*
 * Keeps this object at the origin. With form animation enabled, it re-aligns after each camera
 * move: to FormCamera while a form chain is open, otherwise back to the origin.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Animations;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Helpers
{
	public class WizardCameraController : MonoBehaviour
	{
		public AnimationFormController CameraController;
		public Camera FormCamera;

		private void Start()
		{
			transform.position = Vector3.zero;

			if (CameraController != null && SingletonBehavior<AppViewBase>.Instance.Settings.EnableFormAnimation)
				CameraController.MovingCompleted += ChangePosition;
		}

		private void OnDestroy()
		{
			// Removing a handler that was never added does nothing, so the animation setting needs
			// no check here.
			if (CameraController != null)
				CameraController.MovingCompleted -= ChangePosition;
		}

		private void ChangePosition()
		{
			if (FormCamera != null)
				transform.position = AppViewModel.Forms.FormsChainOpened.Value
					? FormCamera.transform.position
					: Vector3.zero;
		}
	}
}
