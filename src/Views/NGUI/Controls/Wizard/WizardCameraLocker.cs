/*
 * Disables the zoom and drag camera components while its wizard step runs, and re-enables them
 * when the client is disabled or no wizard is active.
 */
using System;
using Assets.Views.Base.Controls.Wizard.Clients;
using Assets.Views.NGUI.Extensions.Cameras;
using UnityEngine;


namespace Assets.Views.NGUI.Controls.Wizard
{
    public class WizardCameraLocker : WizardStepClient
    {
        public bool LockZoom;
        public CameraZoom ZoomComponent;
        
        public bool LockDrag;

        public DraggableCamera DragComponent;

        protected override void OnDisabled()
        {
            SetComponentsState(true);
        }

        protected override void RunImplementation(Action callback)
        {
            SetComponentsState(false);
        }

        protected override void ProcessIfNoWizards()
        {
            SetComponentsState(true);
        }

        /// <summary>
        /// Touches only components whose Lock flag is set and that are assigned; the others keep
        /// whatever state they had.
        /// </summary>
        private void SetComponentsState(bool isEnabled)
        {
            if (LockZoom && ZoomComponent != null)
            {
                ZoomComponent.enabled = isEnabled;
            }

            if (LockDrag && DragComponent != null)
            {
                DragComponent.enabled = isEnabled;
            }
        }
    }
}
