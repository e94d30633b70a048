/*
 * Runs the Nords main-scene sector. Awake registers the view in MainSceneView.Modules.Sector,
 * takes the sector context from the app view model and raises ContextSet. Start then gives each
 * child building view the context entry for its SlotId and sets the camera zoom limit. The gentle
 * enable and disable pair sets the panel alpha, toggles the draggable camera object and enables or
 * disables the context. InitMovingToTarget tweens the drag camera to a slot and reports the
 * building through OnMovingFinished.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Assets.Views.Base;
using Assets.Views.Base.Common;
using Assets.Views.NGUI.Controls.MainScene;
using Assets.Views.NGUI.Controls.MainScene.Navigation;
using Assets.Views.NGUI.Controls.MainScene.Sector;
using Assets.Views.NGUI.Controls.MainScene.Sector.Building;
using Assets.Views.NGUI.Extensions.Cameras;
using Assets.ViewModel.Base;
using Assets.ViewModel.Nords.Controls.MainScene.Sector;
using Assets.Views.Nords.Controls.MainScene.Sector.Buildings;

using UnityEngine;

namespace Assets.Views.Nords.Controls.MainScene.Sector
{
	public partial class NordsSectorView : BaseView, IGentlyDisabler, ISectorManager
	{
		public float AllowedCameraGap = 200;
		public SectorCameraDynamicConstrain CameraConstrainControl;
		public CameraZoom CameraZoom;
		public DragCamera DragCamera;

		private NordsSectorBuildingView[] _views;
		public event Action<GameObject> OnMovingFinished;
		/// <summary>
		/// Raised in Awake once Context is assigned, for listeners created before the context
		/// existed.
		/// </summary>
		public event Action ContextSet;

		DragCamera ISectorManager.DragCamera
		{
			get { return DragCamera; }
		}

		ReadOnlyCollection<GameObject> ISectorManager.BuildingDetailsTemplates
		{
			// This sector supplies no details templates.
			get { return null; }
		}

		bool ISectorManager.AnimationEnabled
		{
			get { return Context != null && Context.AnimationEnabled.Value; }
		}

		Vector2 ISectorManager.SectorSize
		{
			get { return CameraConstrainControl != null ? CameraConstrainControl.SectorSize : Vector2.zero; }
		}

		Vector2 ISectorManager.SlotsOffset
		{
			// Slots are placed from the sector's own origin.
			get { return Vector2.zero; }
		}

		private UIPanel _sectorPanel;

		protected UIPanel SectorPanel
		{
			get
			{
				return _sectorPanel ?? (_sectorPanel = GetComponent<UIPanel>());
			}
		}

		protected override void Awake()
		{
			MainSceneView.Modules.Sector = this;

			var context = AppViewModel.MainScene.Context.Sector as NordsSectorContext;
			// The typed and the base Context hold the same object; a missing or differently typed
			// sector context throws before base.Awake runs.
			Context = context;
			base.Context = context;

			if (Context == null)
				throw new InvalidOperationException();

			if (ContextSet != null)
				ContextSet();

			base.Awake();
		}

		protected void Start()
		{
			// Only building views that are children at Start are collected, and each SlotId must
			// be an index the context accepts.
			_views = GetComponentsInChildren<NordsSectorBuildingView>();

			foreach (NordsSectorBuildingView v in _views)
				v.SetContext(Context[v.SlotId], this);

			// Max zoom is derived from the sector size, the top and bottom constraints and
			// AllowedCameraGap.
			CameraZoom.MaxZoom = ScreenManager.CalculateMaxZoom(CameraConstrainControl.SectorSize,
																CameraConstrainControl.TopConstrain,
																CameraConstrainControl.BottomConstrain,
																AllowedCameraGap);
		}

		protected override void OnDestroy()
		{
			MainSceneView.Modules.Sector = null;
			base.OnDestroy();
		}

		public new NordsSectorContext Context
		{
			get;
			private set;
		}
		public bool GentlyDisabled
		{
			get { return DragCamera.draggableCamera.gameObject.activeSelf; }
		}

		public void EnableGently()
		{
			SectorPanel.alpha = 1.0f;
			DragCamera.draggableCamera.gameObject.SetActive(true);
			base.Context.Enable();
		}

		public void DisableGently()
		{
			SectorPanel.alpha = 0f;
			DragCamera.draggableCamera.gameObject.SetActive(false);
			base.Context.Disable();
		}

		/// <summary>
		/// A slot id matching no view does nothing: no selectors are hidden, the camera does not
		/// move and no event is raised.
		/// </summary>
		public void InitMovingToTarget(int targetSlotId)
		{
			NordsSectorBuildingView target = _views
														.FirstOrDefault(v => v.SlotId == targetSlotId);

			if (target != null)
			{
				((NordsSectorContext)Context).HideAllSelectors();

				// The target's world position is turned into the camera parent's local space, and
				// z keeps the camera's depth so only x and y change.
				Vector4 targetPosition = DragCamera.transform.parent.worldToLocalMatrix.MultiplyPoint(target.transform.position);
				targetPosition.z = DragCamera.transform.localPosition.z;

				DragCamera.MoveCameraWithTweener(targetPosition,
												  () =>
												  {
													  ((NordsSectorContext)Context).OnSectorMoveFinished();
													  // Listeners get the building object, or null while the
													  // slot has no loaded building.
													  if (OnMovingFinished != null)
														  OnMovingFinished(target.Building ? target.Building.gameObject : null);
												  });
			}
		}
	}
}
