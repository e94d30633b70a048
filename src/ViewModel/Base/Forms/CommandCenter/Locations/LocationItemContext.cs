/*
 * Backs one row of the command-center locations list, filled either from a full Location the user
 * can see or from a LocationNote, and keeps whichever one was applied last so later button
 * handlers know which id and map position to use. The Set overloads copy names, map position,
 * level, production rate, distance, ownership and remaining resources into bindable properties and
 * hand progress tracking to LocationProgressContext. The callbacks open the troops-info or
 * troops-sending forms filtered to this location, send a collect command, or move the map to the
 * location after the user confirms. Most actions return early when AppModel is not active.
 */
using System;
using System.Globalization;
using Assets.Model.Base;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Mines;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms.TroopsInfo;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.CommandCenter.Locations
{
    /// <summary>
    /// Each Set overload replaces the other source: applying a Location nulls LocationNote and the
    /// reverse, so every callback picks up the source that was applied last.
    /// </summary>
    public class LocationItemContext : SimpleContext, ISettableContext2<Location>, ISettableContext2<LocationNote>, ISettableContext2<LocationItemContext>
    {
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty MapPos = new StringProperty();
        public readonly StringProperty Distance = new StringProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly StringProperty LevelMineTypeIndex = new StringProperty();

        public readonly StringProperty GeneralResources = new StringProperty();
        public readonly StringProperty ProductionSpeed = new StringProperty();
        public readonly IntProperty Picture = new IntProperty();

        // resources
        public readonly ResourcesContext Resources = new ResourcesContext();

        public readonly BoolProperty IsUserOwner = new BoolProperty();
        public readonly BoolProperty IsOtherUserOwner = new BoolProperty();

        public readonly AvatarContext AvatarContext = new AvatarContext();
        public readonly StringProperty Status = new StringProperty();
        public readonly StringProperty Garrison = new StringProperty();
        public readonly StringProperty GarrisonCapacity = new StringProperty();
        public readonly StringProperty StopTime = new StringProperty();
        public readonly LocationProgressContext LocationProgress = new LocationProgressContext();

        public readonly IntProperty ResourceType = new IntProperty();
        /// <summary>
        /// Unit id that OnOpenCallback puts into the troops-info filter; it stays null until
        /// SetUnitIdToOpen is called.
        /// </summary>
        private long? _unitIdToOpen;

        public LocationItemContext()
        {
            
        }

        public Location Location { get; private set; }

        public LocationNote LocationNote { get; private set; }

        #region ISettableContext2 members

        /// <summary>
        /// Copies another item by applying that item's Location, or its LocationNote when it has no
        /// Location; when both are null this item is left as it was.
        /// </summary>
        public void Set(UserReadContext user, LocationItemContext value)
        {
            if (value.Location != null)
            {
                Set(user, value.Location);
            }
            else if (value.LocationNote != null)
            {
                Set(user, value.LocationNote);
            }
        }

        #endregion

        public void Set(UserReadContext user, Location location)
        {
            // A location without mine data is skipped entirely, so the item keeps whatever values
            // it already held.
            if (location == null || location.GameData.MineData == null)
            {
                return;
            }

            Location = location;
            LocationNote = null;

            Name.Set(Location.GameData.Name);
            MapPos.Set(LocationsHelper.GetMapPosString(Location.GameData.MapPos));
            
            SetInfo(Location.GameData.MineData.TypeId, user.Locations.GetMineResourcePerHour(Location));
            
            // The distance is rounded up before formatting, so 12.3 is shown as 13.
            Distance.SetLocalizedValue("forms-radar-rangeValue", Math.Ceiling(UnitWrapperReadOnly.GetDistance(user.MapPos, Location.GameData.MapPos)));
            LocationProgress.Set(user, Location);

            // The null check stops a location with no occupant from counting as owned when the
            // user id is also null.
            IsUserOwner.Set(Location.GameData.OccupantUserId == user.Id && Location.GameData.OccupantUserId != null);
            SetResource(Location.GameData.MineData.TypeId, Location.GameData.MineData.ResourceTotal, user.Locations.GetMineRemainingResources(Location));
            // Passes the location id, looked up in FindInLocationUnits(); a location with no unit
            // there shows no garrison.
            SetGarrisonInfo(user, location.Id);
        }

        /// <summary>
        /// The level fields are only written when the mine type is found, but the production rate
        /// is always written, rounded up, with 4.2 per hour shown as 5 and the localized unit after
        /// it.
        /// </summary>
        private void SetInfo(int typeId, double resPerHour)
        {
            var type = StaticData.Current.MineData.GetMineType(typeId);
            if (type != null)
            {
                Level.Set(type.Level);
                LevelMineTypeIndex.Set(LocationsHelper.GetMineLevelTypeIndex((int)type.Kind, type.Level));
            }

            ProductionSpeed.Set((Math.Ceiling(resPerHour) + " " + Localizer.Instance.Localize("forms-commandCenter-locationsMeasureUnitsPerHour")));
        }

        /// <summary>
        /// Fills the row from a note about a location the user does not own: IsUserOwner is always
        /// false, and the occupant's avatar and sector name are shown when that user's note exists.
        /// </summary>
        public void Set(UserReadContext user, LocationNote locationNote)
        {
            if (locationNote == null || locationNote.MineInfo == null)
            {
                return;
            }

            Location = null;
            LocationNote = locationNote;

            Name.Set(LocationNote.Name);
            MapPos.Set(LocationsHelper.GetMapPosString(LocationNote.MapPos));
            
            SetInfo(LocationNote.MineInfo.TypeId, AppModel.LocationNotes.GetMineResourcePerHour(LocationNote));

            var distance = UnitWrapperReadOnly.GetDistance(user.MapPos, LocationNote.MapPos);
            Distance.SetLocalizedValue("forms-radar-rangeValue", Math.Ceiling(distance));
            // This overload only stores the note, so the collection times and progress are not
            // filled for notes.
            LocationProgress.Set(LocationNote);

            IsUserOwner.Set(false);

            IsOtherUserOwner.Set(LocationNote.OccupantUserId != null);
            if (LocationNote.OccupantUserId != null)
            {
                var occupiantUserNote = AppModel.UserNotes[LocationNote.OccupantUserId.Value];
                if (occupiantUserNote != null)
                {
                    AvatarContext.Set(occupiantUserNote);
                    Status.Set(occupiantUserNote.SectorName);
                }
            }
            else
            {
                // Status is only set to the localized not-occupied text when there is no occupant;
                // an occupant with no user note leaves Status unchanged.
                Status.SetLocalizedValue("forms-radar-isNotOccupied");
            }

            // The remaining amount is rounded down here, while the Location path passes it to
            // SetResource unrounded.
            SetResource(LocationNote.MineInfo.TypeId, LocationNote.MineInfo.ResourceTotal, Math.Floor(AppModel.LocationNotes.GetMineRemainingResources(LocationNote)));
            Garrison.Set(String.Empty);
        }

        /// <summary>
        /// Mine types without a resource type return before anything is set. Otherwise Picture
        /// becomes the kind index, and Biochips mines add level minus one, so a level 3 Biochips
        /// mine uses kind + 2. count is wrapped in the matching Resources value and mineInfo is
        /// appended as " / 5000" for a total of 5000. A resource type that is not listed in the
        /// switch leaves Resources unchanged.
        /// </summary>
        protected virtual void SetResource(int typeId, double mineInfo, double count)
        {
            var type = StaticData.Current.MineData.GetMineType(typeId);

            if (!type.ResourceType.HasValue)
            {
                return;
            }

            var pictureIndex = (int)type.Kind;
            if (type.Kind == MineKindId.Biochips)
            {
                pictureIndex += type.Level - 1;
            }

            Picture.Set(pictureIndex);
            ResourceType.Set((int)type.ResourceType.Value);

            var perHour = String.Format(" / {0}", mineInfo);

            switch (type.ResourceType.Value)
            {
                case ResourceTypeId.GoldMoney:
                    Resources.Set(Assets.Model.Base.Gameplay.Common.Resources.FromGoldMoney(count), perHour);
                    break;
                case ResourceTypeId.Money:
                    Resources.Set(Assets.Model.Base.Gameplay.Common.Resources.FromMoney(count), perHour);
                    break;
                case ResourceTypeId.Uranium:
                    Resources.Set(Assets.Model.Base.Gameplay.Common.Resources.FromUranium(count), perHour);
                    break;
                case ResourceTypeId.Titanite:
                    Resources.Set(Assets.Model.Base.Gameplay.Common.Resources.FromTitanite(count), perHour);
                    break;
                case ResourceTypeId.Biochips:
                    Resources.Set(Assets.Model.Base.Gameplay.Common.Resources.FromBiochips(count), perHour);
                    break;
            }
        }

        /// <summary>
        /// Looks up the user's unit stationed at the location id and reads its troop capacity. A
        /// missing unit or a capacity of zero or less clears both strings. A capacity of 120 gives
        /// "120" in invariant culture and the localized garrison text filled with 120.
        /// </summary>
        protected void SetGarrisonInfo(UserReadContext user, long id)
        {
            var locationUnits = user.Units.FindInLocationUnits();
            var capacity = locationUnits.ContainsKey(id) ? locationUnits[id].TroopsPayload.Troops.Capacity() : 0;
            Garrison.Set((capacity <= 0) ? String.Empty : String.Format(Localizer.Instance.Localize("forms-radar-garrison"), capacity));
            GarrisonCapacity.Set((capacity <= 0) ? String.Empty : capacity.ToString(CultureInfo.InvariantCulture));
        }

        protected void SetGeneralResources(double total)
        {
            // The total is rounded down, so 1234.7 is shown as "/1234".
            GeneralResources.Set(string.Format("/{0}", Math.Floor(total)));
        }

        /// <summary>
        /// Returns this so the call can be chained onto ContextUtils.Make inside the
        /// LocationsContext query.
        /// </summary>
        public LocationItemContext SetUnitIdToOpen(long unitId)
        {
            _unitIdToOpen = unitId;
            return this;
        }

        public void OnOpenCallback()
        {
            if (!AppModel.IsActive)
            {
                return;
            }

	        var locationId = Location == null ? LocationNote.Id : Location.Id;

	        using (var user = AppModel.ReadUser())
	        {
		        // The troops-info form is only opened when the user has a unit stationed at this
		        // location; otherwise the click does nothing.
		        if (!user.Units.FindInLocationUnits().ContainsKey(locationId))
		        {
			        return;
		        }
	        }

			var filterSettings = new TroopsFilterHelper.FilterSettings
			{
				OwnerId          = AppModel.UserId,
				TargetId         = -locationId,
				UnitId           = _unitIdToOpen,
				MapObjTypeId     = MapObjectTypeId.UserOrLocation,

			};

			var filter = new TroopsFilterHelper.Filter
			{
				CategoryFilter	 = TroopsFilterCategories.ThisUserInOtherSector,
				KindIdfilter	 = TroopsKindId.All,
			};

			var state = new TroopsInfoContext.State
			{
				FilterSettings = filterSettings,
				Filter         = filter,
				OrderId        = TroopsOrderId.Reinforcement,
				TurnOnDropDownFilter = false

			};
			AppViewModel.Forms.Open(FormType.TroopsInfo, state);
        }

        public void OnAttackCallback()
        {
            DoAction(TroopsOrderId.Occupation);
        }

        public void OnDefenceCallback()
        {
            DoAction(TroopsOrderId.Reinforcement);
        }

        public void OnReconCallback()
        {
            DoAction(TroopsOrderId.Intelligence);
        }

        /// <summary>
        /// Opens the troops-sending form against this location with the given order and any of the
        /// user's troops. No troops are preselected.
        /// </summary>
        public void DoAction(TroopsOrderId orderId)
        {
            if (!AppModel.IsActive)
            {
                return;
            }

            var locationId = Location == null ? LocationNote.Id : Location.Id;
            var filterSettings = new TroopsFilterHelper.FilterSettings
            {
                OwnerId = AppModel.UserId,
                TargetId = - locationId,
                MapObjTypeId = MapObjectTypeId.UserOrLocation
            };

            var filter = new TroopsFilterHelper.Filter
            {
                CategoryFilter = TroopsFilterCategories.ThisUserAll,
                KindIdfilter = TroopsKindId.All
            };

            var state = new TroopsSendingContext.State
            {
                FilterSettings = filterSettings,
                Filter = filter,
                OrderId = orderId,
                SelectedSectorTroopsPayload = null,
                SelectedBunkerTroops = null
            };
            AppViewModel.Forms.Open(FormType.TroopsSendingForm, state);
        }

        public void CollectMineResources()
        {
			// Collection only applies to an owned Location; a note-backed row has nothing to
			// collect.
			if (!AppModel.IsActive || Location == null)
			{
				return;
			}

			// On success the user is read again and the row is rebuilt through Set, which also
			// restarts LocationProgress. AppModel is checked a second time because the callback
			// runs later.
			new CollectMineResourcesCmd(Location).IfOk(cmd =>
			{
				if (!AppModel.IsActive)
				{
					return;
				}

				using (var user = AppModel.ReadUser())
				{
					Set(user, Location);
				}
			}).Execute();
        }

        /// <summary>
        /// The map only opens after the user answers Yes. It goes to the note's position when there
        /// is no Location, and the forms are closed after the map is opened.
        /// </summary>
        public void OnGoTo()
        {
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-mineLocationAvatarPrefab-goToMapAlert"), DialogResult.Yes | DialogResult.No, true, delegate(DialogResult result)
            {
                if (result != DialogResult.Yes)
                {
                    return;
                }
                AppViewModel.MainScene.OpenMap(Location == null ? LocationNote.MapPos : Location.GameData.MapPos, GlobalMapContext.GlobalMapStates.Normal);
                AppViewModel.Forms.Close();
            }, null, null);
        }
    }
}
