/*
 * Nords sector version of the wizard move client. It gives the base class the sector's drag camera
 * and context and listens to the sector view's OnMovingFinished for drag events. It passes the
 * target, its position and the camera's orthographic size to NordsWizardPopup.SetTarget.
 */
using System;

using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Views.Base.Controls.Wizard.Clients;
using Assets.Views.NGUI.Controls.MainScene;
using Assets.Views.Nords.Controls.MainScene.Sector;
using Assets.Views.NGUI.Extensions.Cameras;

using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard
{
	public class NordsWizardStepSectorMoveClient : WizardStepSectorMoveClient
	{
		public NordsSectorView SectorView;

		protected override DragCamera SectorDragCamera
		{
			get { return SectorView.DragCamera; }
		}

		protected override SectorContext Context
		{
			get { return SectorView.Context; }
		}

		protected void Awake()
		{
			if (SectorView == null)
				throw new InvalidOperationException("WizardStepSectorMoveClient. SectorView required!");
		}

		protected override void SubscribeDrag()
		{
			SectorView.OnMovingFinished += HandleExternalMoving;
		}

		protected override void UnsubscribeDrag()
		{
			SectorView.OnMovingFinished -= HandleExternalMoving;
		}

		protected override GameObject GetClickerObj()
		{
			// The clicker is the first child of a child named Clicker under TargetObject; with no
			// Clicker child the result is null.
			Transform clickerTransform = GetChildByName(TargetObject.transform, "Clicker");
			if (clickerTransform == null)
				return null;

			Transform clickerControlTransform = clickerTransform.transform.GetChild(0);
			return !clickerControlTransform ? null : clickerControlTransform.gameObject;
		}

		protected override void SetTarget()
		{
			// The orthographic size is the scale that SetTarget divides the position by.
			NordsWizardPopup.SetTarget(TargetObject, GetPosition(), SectorDragCamera.Camera.orthographicSize);
		}
	}
}
