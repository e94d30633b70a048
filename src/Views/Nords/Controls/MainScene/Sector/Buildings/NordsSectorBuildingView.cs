/*
 * Shows one building slot of a sector. When the slot's context holds a building, it loads that
 * building's prefab through a ModuleLoader, from a remote bundle or from Resources, and swaps the
 * empty slot sprite for the loaded control. Bind hooks the context's building and state values and
 * the parent sector's race value. UpdateBuilding decides whether to reuse, drop or start loading a
 * control, and BuildingLoaded wires a new instance and pushes level, init state and race into it.
 * Clicks on the slot sprite or on the building both go to Context.Click.
 */
using System.Collections.Generic;

using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Views.Base;
using Assets.Views.Base.Common.Managing;
using Assets.Views.NGUI.Controls.MainScene.Sector.Building;
using Assets.Views.NGUI.Extensions.Buttons;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;

using UnityEngine;


namespace Assets.Views.Nords.Controls.MainScene.Sector.Buildings
{
	public class NordsSectorBuildingView : SectorBuildingDetailsView
	{
		/// <summary>
		/// Formatted with the building type id: type 7 gives b_7, the name looked up in bundles
		/// and, through BuildingObjectPathInResources, the path Prefabs/Buildings/b_7.
		/// </summary>
		public string BuildingObjectNameFormat = "b_{0}";
		public const string BuildingObjectPathInResources = "Prefabs/Buildings/{0}";

		public int SlotId;
		public SpriteRenderer Slot;		

		public ModuleLoader BuildingLoader;

		private IPressHandler _slotHandler;
		private NordsSectorBuildingControl _building;
		private int _buildingTypeId;
		private bool _buildingActive;
		/// <summary>
		/// Shared by every instance and keyed by object name; only successful Resources loads are
		/// stored, so a missing prefab is looked up again next time.
		/// </summary>
		private static Dictionary<string, GameObject> LoadedPrefabs;

		private NordsSectorView _parentSectorView;

		public NordsSectorBuildingControl Building
		{
			get { return _building; }
		}

		protected override void Awake()
		{
			base.Awake();
			BuildingLoader.ModuleLoaded += BuildingLoaded;

			if (Slot)
			{
				_slotHandler = Slot.GetComponent(typeof(IPressHandler)) as IPressHandler;
				if (_slotHandler != null)
					_slotHandler.Clicked += OnClick;

				UpdateDragHandlerCamera();
				UpdateDetailsDragCamera();
			}
		}

		protected override void OnParentViewChanged()
		{
			base.OnParentViewChanged();
			UpdateDragHandlerCamera();
			UpdateDetailsDragCamera();
		}

		/// <summary>
		/// Unbind runs before the base update and Bind after it, so repeated updates do not add
		/// UpdateBuilding and BuildingStateChanged twice.
		/// </summary>
		protected override void UpdateView()
		{
			Unbind();
			base.UpdateView();
			Bind();
		}

		protected override void UpdateDetailsView()
		{
		}

		protected void Bind()
		{
			if (Context == null) return;	
			Context.Building.OnChange += UpdateBuilding;
			Context.State.OnChange += BuildingStateChanged;
			
			// Any other parent type leaves _parentSectorView null and skips the race subscription.
			_parentSectorView = ParentView as NordsSectorView;

			if (_parentSectorView != null)
			{
				_parentSectorView.Context.Race.OnChange += BuildingChanged;
			}

			UpdateBuilding();
		}

		protected void Unbind()
		{
			if (Context == null) return;
			Context.Building.OnChange -= UpdateBuilding;
			Context.State.OnChange -= BuildingStateChanged;
		}

		/// <summary>
		/// The stub is hidden first. A control of another type id is dropped and the loader cleared
		/// so a new source is chosen. A kept control is shown or hidden by _buildingActive. With no
		/// control, a load starts and BuildingLoaded finishes the work later.
		/// </summary>
		private void UpdateBuilding()
		{
			if (BuildingLoader && BuildingLoader.Stub)
				BuildingLoader.Stub.SetActive(false);

			_buildingActive = Context != null && Context.Building.Value != null;

			if (_building && _buildingActive)
			{				
				// Example: the control was built for type 3 and the context now holds type 5; the
				// reference and loader are cleared, so the next steps start loading b_5.
				if (_buildingTypeId != Context.Building.Value.TypeId)
				{
					_building = null;
					BuildingLoader.ModuleTemplate = null;
					BuildingLoader.BundleObjectName = null;
				}
			}

			if (_building)
				_building.gameObject.SetActive(_buildingActive);

			if (!_building && TryStartBuildingLoad())
				return;

			if (!_building)
				return;

			if (Slot)
				Slot.gameObject.SetActive(!_buildingActive);


			// With a control already present, BuildingLoaded is called directly to re-apply level,
			// state and race.
			BuildingLoaded();
		}

		/// <summary>
		/// Returns true only when LoadOnDemand was called. While neither a template nor a bundle
		/// name is set, a bundle holding the object wins over the Resources prefab; an already
		/// configured loader is just asked to load again.
		/// </summary>
		private bool TryStartBuildingLoad()
		{
			if (!BuildingLoader)
				return false;

			if (!_buildingActive)
			{
				// An empty slot also stops a pending on-demand load.
				BuildingLoader.StopLoadOnDemand();
				return false;
			}

			if (BuildingLoader.IsLoading) return false;

			if (!BuildingLoader.ModuleTemplate && string.IsNullOrEmpty(BuildingLoader.BundleObjectName))
			{
				SectorBuildingInfoContext.SectorBuildingInfo buildingInfo = Context.Building.Value;
				string buildingName = string.Format(BuildingObjectNameFormat, buildingInfo.TypeId);

				if (AppView.Bundles != null && AppView.Bundles.CanGetBundleForGameObject(buildingName))
				{
					BuildingLoader.LoadSource = ModuleLoader.LoadSources.RemoteBundle;
					BuildingLoader.BundleObjectName = buildingName;

					// The stub stays visible while the bundle loads; BuildingLoaded hides it.
					if (BuildingLoader && BuildingLoader.Stub)
						BuildingLoader.Stub.SetActive(true);
				}
				else
				{
					GameObject buildingPrefab;
					if (LoadedPrefabs == null || !LoadedPrefabs.TryGetValue(buildingName, out buildingPrefab))
					{
						buildingPrefab = Resources.Load<GameObject>(string.Format(BuildingObjectPathInResources, buildingName));
						if (buildingPrefab)
						{
							if (LoadedPrefabs == null)
								LoadedPrefabs = new Dictionary<string, GameObject>();

							LoadedPrefabs[buildingName] = buildingPrefab;
						}
					}

					BuildingLoader.LoadSource = ModuleLoader.LoadSources.LocalPrefab;
					if (buildingPrefab)
					{
						BuildingLoader.ModuleTemplate = buildingPrefab;
					}
					else
					{
						// With no prefab, no load starts and the slot keeps no building.
						Debug.LogError("Failed to load building = " + buildingName, this);
						return false;
					}
				}
			}

			BuildingLoader.LoadOnDemand();
			return true;
		}

		private void BuildingLoaded()
		{
			// A new control is adopted only once; later calls just refresh it, and Details comes
			// from it only when none was set.
			if (!_building)
			{
				_building = BuildingLoader.Instance.GetComponent<NordsSectorBuildingControl>();
				_building.Clicked += OnClick;
				_building.SetDragCamera(ParentView.DragCamera);
				_building.EnableAnimation(ParentView.AnimationEnabled);

				if (Details == null)
					Details = _building.Details;

				// Remembered so UpdateBuilding can detect a change of building type.
				_buildingTypeId = Context.Building.Value.TypeId;
			}

			if (Slot)
				Slot.gameObject.SetActive(!_buildingActive);

			if (BuildingLoader && BuildingLoader.Stub)
				BuildingLoader.Stub.SetActive(false);

			BuildingChanged();
			UpdateDetailsDragCamera();
		}

		private void BuildingChanged()
		{
			if (Context.Building.Value == null || !_building) return;

			_building.Set(Context.Building.Value.Level, 
						Context.Building.Value.InitState,
						(Race) _parentSectorView.Context.Race.Value);
		}

		private void BuildingStateChanged()
		{
			if (_building)
				_building.SetState(Context.State.Value);
		}

		protected void OnClick()
		{
			if (Context != null)
				Context.Click();
		}

		private void UpdateDragHandlerCamera()
		{
			if (ParentView == null) return;

			// Only a DragHandler gets the parent's drag camera; other press handlers are left
			// unchanged.
			DragHandler slotHandler = _slotHandler as DragHandler;

			if (slotHandler != null)
				slotHandler.DragCamera = ParentView.DragCamera;
		}
	}
}
