/*
 * Disables the chosen camera zoom and drag components while one of its wizard steps runs. It
 * re-enables them when no wizard is active or this client is disabled. Only components whose Lock
 * flag is set are touched.
 */
using System;
using Assets.Views.Base.Common.Cameras;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard2.Clients
{
	public class WizardCameraLocker : WizardStepClient
	{
		public Boolean LockZoom;
		public CameraZoom ZoomComponent;
		public Boolean LockDrag;
		public DraggableCamera DragComponent;

		protected override void OnDisabled()
		{
			SetComponentsState(true);
		}

		protected override void RunImplementation(System.Action callback)
		{
			// The callback is not invoked, so the step is not completed from here.
			SetComponentsState(false);
		}

		protected override void ProcessIfNoWizards()
		{
			SetComponentsState(true);
		}

		private void SetComponentsState(bool isEnabled)
		{
			if (LockZoom && ZoomComponent != null) {
				ZoomComponent.enabled = isEnabled;
			}

			if (LockDrag && DragComponent != null) {
				DragComponent.enabled = isEnabled;
			}
		}
	}
}
