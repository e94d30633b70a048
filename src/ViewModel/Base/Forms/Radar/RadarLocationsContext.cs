/*
 * Lists mine locations for a radar building, filtered by two drop-down menus: one for resource
 * type and one for occupancy state. Initialize fills both menus. On each enable, if the user has a
 * map position, OnEnabled runs GetLocationsCmd and Refresh does nothing until it finishes. The
 * finish handler then resets both menus to their first entry and marks the context dirty. Refresh
 * reads the building's radar radius, keeps the available mines that pass both filters, and builds
 * one item context per mine.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Forms.CommandCenter.Locations;

namespace Assets.ViewModel.Base.Forms.Radar
{
	public class RadarLocationsContext : RefreshableContext
	{
		private UserRef<SceneObject> _sceneObjectRef;
		private bool _dataRecieved;

		public readonly Collection<LocationItemContext> Collection = new Collection<LocationItemContext>();
		public readonly StringProperty SearchRadius = new StringProperty();
		public readonly IntProperty FoundCount = new IntProperty();
		public readonly BoolProperty NoLocations = new BoolProperty();

		public readonly DropDownContext DropDownMenuState = new DropDownContext();
		public readonly DropDownContext DropDownMenuTypes = new DropDownContext();

		public readonly BoolProperty IsLoading = new BoolProperty();

		public void Set(UserRef<SceneObject> soRef)
		{
			// Passing the same reference again does not mark the context dirty.
			if (_sceneObjectRef == soRef)
				return;

			_sceneObjectRef = soRef;
			MarkAsDirty();
		}

		protected override void Initialize(UserReadContext user)
		{
			SetDropDownLists(user);
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Locations.LocationsChanged);
		}

		protected override void OnEnabled()
		{
			DropDownMenuState.OnItemSelected += MarkAsDirty;
			DropDownMenuTypes.OnItemSelected += MarkAsDirty;

			// The flag is reset on every enable. A user without a map position is treated as
			// already loaded, so no fetch command runs.
			_dataRecieved = false;

			using (var user = AppModel.ReadUserOrUseCurrent())
				_dataRecieved = user.MapPos == null;

			if (!_dataRecieved)
			{
				var cmd = new GetLocationsCmd();

				cmd.IfStarting(_ => IsLoading.Set(true));
				cmd.IfFinished(_ =>
				{
					IsLoading.Set(false);
					// Both menus go back to index 0 ("all") before the dirty mark, so the first
					// list after loading is unfiltered.
					DropDownMenuState.SetIndex(0);
					DropDownMenuTypes.SetIndex(0);
					MarkAsDirty();
					_dataRecieved = true;
				});

				cmd.Execute();
			}
		}

		protected override void OnDisabled()
		{
			// These removals mirror the additions in OnEnabled, so handlers do not pile up across
			// repeated enable cycles.
			DropDownMenuState.OnItemSelected -= MarkAsDirty;
			DropDownMenuTypes.OnItemSelected -= MarkAsDirty;
		}

		protected override void Refresh(UserReadContext user)
		{
			if (!_dataRecieved)
				return;

			var sceneObject = _sceneObjectRef.Get(user);

			// When the building has no radar radius, SearchRadius keeps whatever value it last
			// held.
			var maxDist = sceneObject.GetBuildingLevelInfo().MineRadarRadius;

			if (maxDist.HasValue)
				SearchRadius.Set(Localizer.Instance.Localize("forms-radar-rangeValue", maxDist.Value));

			var cachedLocs = user.Locations.CachedLocations;

			var availableMines = AppModel.LocationNotes.GetAvailableMines();

			// Both filters read the menus' current Index at refresh time, so a selection change
			// only needs a dirty mark to take effect.
			var locationsToDisplay = availableMines.Where(note => note.IsMine && CheckResourceType(note.MineInfo.TypeId) && CheckState(user, note))
				.Select(note => GetLocationContext(user, note, cachedLocs))
				.ToList();

			FoundCount.Set(locationsToDisplay.Count);
			NoLocations.Set(FoundCount == 0);

			Collection.Set2(user, locationsToDisplay);
		}

		private bool CheckResourceType(int typeId)
		{
			// A mine type with no resource type is never listed, even when "all" is selected.
			var type = StaticData.Current.MineData.GetMineType(typeId).ResourceType;

			if(type == null)
				return false;

			var resType = (ResourceTypeId)type;

			var index = DropDownMenuTypes.Index;

			// These cases must follow the key order in SetDropDownLists. Any index above 5 rejects
			// every mine.
			switch(index)
			{
				case 0://All
					return true;
				case 1://Uranium
					return resType == ResourceTypeId.Uranium;
				case 2://Titanite
					return resType == ResourceTypeId.Titanite;
				case 3://Money
					return resType == ResourceTypeId.Money;
				case 4://GoldMoney
					return resType == ResourceTypeId.GoldMoney;
				case 5://Biochips
					return resType == ResourceTypeId.Biochips;
				default:
					return false;
			}
		}

		private bool CheckState(UserReadContext user, LocationNote note)
		{
			var index = DropDownMenuState.Index;

			// Index 3 can only be chosen when the user is in an alliance, because that entry is
			// added only then. It passes a note only when both alliance ids are non-null and
			// equal. Every other path reaches the final false.
			switch(index)
			{
				case 0://All
					return true;
				case 1://Free
					return note.OccupantUserId == null;
				case 2://Occupied
					return note.OccupantUserId != null;
				case 3://OccupiedByMyAlliance
					if(note.OccupantUserId != null)
					{
						var userNote = AppModel.UserNotes[note.OccupantUserId.Value];

						if(user.Alliance.UserAllianceId != null && userNote.AllianceId != null && user.Alliance.UserAllianceId == userNote.AllianceId)
							return true;
					}
					break;
				default:
					return false;
			}

			return false;
		}

		private static LocationItemContext GetLocationContext(UserReadContext user, LocationNote note, IEnumerable<Location> cachedLocs)
		{
			// There are three outcomes. A note with no cached location gives a note-based item. A
			// cached location that the user's units do not occupy also gives a note-based item. A
			// cached location that they do occupy gives a location-based item with the occupying
			// unit's id to open.
			var loc = cachedLocs.FirstOrDefault(l => note.Id == l.Id);

			if(loc != null && !user.Units.FindInOccupatedLocationUnits().ContainsKey(loc.Id))
				return ContextUtils.Make<LocationItemContext, LocationNote>(user, note);

			return loc == null ? ContextUtils.Make<LocationItemContext, LocationNote>(user, note) : ContextUtils.Make<LocationItemContext, Location>(user, loc).SetUnitIdToOpen(user.Units.FindInOccupatedLocationUnits()[loc.Id].UnitId);
		}

		private void SetDropDownLists(UserReadContext user)
		{
			DropDownMenuTypes.Set(new[]
			{
				"forms-radar-resourceType-all",
				"forms-radar-resourceType-uranium",
				"forms-radar-resourceType-titanite",
				"forms-radar-resourceType-money",
				"forms-radar-resourceType-goldMoney",
				"forms-radar-resourceType-biochips"
			});

			List<string> dataList = new List<string>
			{
				"forms-radar-state-all",
				"forms-radar-state-free",
				"forms-radar-state-occupied"
			};
			// The alliance entry is appended last, so it lands at index 3, which is what
			// CheckState expects.
			if(user.Alliance.UserAllianceId != null)
			{
				dataList.Add("forms-radar-state-occupiedByAllience");
			}

			DropDownMenuState.Set(dataList);
		}
	}
}
