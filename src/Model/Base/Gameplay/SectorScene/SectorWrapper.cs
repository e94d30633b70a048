/*
 * Keeps the editable view of the player's sector: name, avatar and skin setters, the scene's
 * buildings, a map from slot id to the object standing on it, and the collection of resources from
 * building storages. A click moves resources from a building's storage into the player's at once
 * and records the amount in ClickedBuildings, keyed by building id. PurgeClickedBuildings later
 * drains that record into a sorted list, and UndoPurgeClickedBuildings and ApplyClickedBuildings
 * replay entries against the storages. PlaceObject and RemoveSceneObject keep the scene list, shop
 * tabs, events and slot map in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjects.GraphicsData;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.SectorScene
{
    public class SectorWrapper : SectorWrapperReadOnly
    {
        /// <summary>
        /// Every slot in static data starts empty, then each scene object overwrites its own slot.
        /// A slot id missing from static data is still added by the indexer, and when two objects
        /// share a slot the later one is kept.
        /// </summary>
        public SectorWrapper(User user, UserWrapper wrapper) : base(user, wrapper)
        {
            var slotData = StaticData.Current.SlotData.Slots;
            SlotsForSceneObjects = new Dictionary<int, SceneObject>(slotData.Count);
            foreach(var slot in slotData)
                SlotsForSceneObjects[slot.Id] = null;
            foreach(var so in Scene.SceneObjects)
                SlotsForSceneObjects[so.GraphicsInfo.SlotId] = so;

            UpdateGetters();
        }

        public string Name
        {
            get { return Sector.Name; }
            // Both the name and avatar setters raise OnUserInfoChanged after writing, so profile
            // listeners see the new value.
            set 
            { 
                Sector.Name = value;
                OnUserInfoChanged.Enqueue();
            }
        }

        public string Avatar
        {
            get { return Sector.Avatar; }
            set 
            { 
                Sector.Avatar = value;
                OnUserInfoChanged.Enqueue();
            }
        }

        public UserCitySkinData SkinData
        {
            get { return GameData.CitySkinsData; }
            set { GameData.CitySkinsData = value; }
        }

        /// <summary>
        /// AsReadOnly wraps the live lists, so later Add or Remove calls show through. If
        /// Scene.SceneObjects or the deleted-type list is replaced by a new instance, this must be
        /// called again.
        /// </summary>
        public void UpdateGetters()
        {
            Buildings = Scene.SceneObjects != null
                ? Scene.SceneObjects.AsReadOnly()
                : null;

            BuildingsDeletedByUserTypeIds = Sector.BuildingsDeletedByUserTypeIds != null
                ? Sector.BuildingsDeletedByUserTypeIds.AsReadOnly()
                : null;
        }

        public bool TryClickResourceBuilding(SceneObject building)
        {
            Resources resources;
            return TryClickResourceBuilding(building, out resources);
        }


        /// <summary>
        /// Returns true whenever the click is allowed, even if nothing was collected; resources is
        /// then null and the last-click time is left unchanged.
        /// </summary>
        public bool TryClickResourceBuilding(SceneObject building, out Resources resources)
        {
            resources = null;

            if(!CanClickResourceBuilding(building))
                return false;

            resources = ClickResourceBuilding(building);

            if(resources != null)
            {
                if(LastClickedBuildingsTime.ContainsKey(building.Id))
                {
                    LastClickedBuildingsTime[building.Id] = User.Normalization.Time;
                }
                else
                {
                    LastClickedBuildingsTime.Add(building.Id, User.Normalization.Time);
                }
            }

            return true;
        }

        /// <summary>
        /// Collects from the storage. If nothing moved but the user has the GetStarterResource
        /// quest, an empty Resources still records a click. The sector's click counter is raised
        /// before use, so the first click gets id 1 when the counter starts at 0. A clone is
        /// returned so callers can't change the amount kept in ClickedBuildings.
        /// </summary>
        Resources ClickResourceBuilding(SceneObject building)
        {
            var resources = ChangeLocalStorage(building);
            
            if (resources == null)
            {
                // Special case: user already got last resource generation quest but haven't visited sector since then
                var quest = User.Quests.GetByPrototype(ScriptedCaseType.GetStarterResource);
                if (quest != null)
                {
                    resources = new Resources();
                }
                else
                {
                    return null;
                }
            }

            AddToRequestDto(building, ++Sector.LastResourceBuildingClickId, resources);

            return resources.Clone();
        }

        /// <summary>
        /// A second click on a building that is already pending adds its amount to the stored entry
        /// and keeps the first click id; the new id is dropped.
        /// </summary>
        void AddToRequestDto(SceneObject building, long clickId, Resources resources)
        {
            ClickedBuildingInfo cb;
            if(ClickedBuildings.TryGetValue(building.Id, out cb))
            {
                cb.CollectedResources.Add(resources);
            }   
            else
            {
                ClickedBuildings.Add(building.Id, new ClickedBuildingInfo
                {
                    BuildingId = building.Id,
                    ClickId = clickId,
                    CollectedResources = resources,
                    Building = building
                });
            }
        }

        /// <summary>
        /// Moves resources from the building's storage into the player's, capped by free room under
        /// the limit. Example: limit 100, held 80, storage 50 gives freeRoom 20 and output 20.
        /// </summary>
        Resources ChangeLocalStorage(SceneObject so)
        {
            if (!so.IsBuilding)
                return null;
            if (so.BuildingInfo.LocalStorage == null)
                return null;

            var freeRoom = User.Resources.ResourcesLimit.Clone();
            freeRoom.Substract(User.Resources.Raw);

            var output = so.BuildingInfo.LocalStorage.Clone();
            output.ThresholdMax(freeRoom);

            // Nothing to move, for example when the limit is already reached: the storage is
            // untouched and null tells callers that no click happened.
            if (output.Capacity() <= 0)
                return null;

            // The building gives up what was moved: the output, already capped by the free room.
            so.BuildingInfo.LocalStorage.Substract(output);
            User.Resources.Add(output);

            return output;
        }

        /// <summary>
        /// For each scene building with a pending entry, takes the recorded amount out of its
        /// storage again and credits the player. Buildings without a storage are skipped, and
        /// entries for buildings not in the scene are ignored.
        /// </summary>
        public void ApplyClickedBuildings()
        {
            foreach (var b in Sector.SectorScene.SceneObjects)
            {
                if (!b.IsBuilding)
                    continue;
                ClickedBuildingInfo cb;
                if (!ClickedBuildings.TryGetValue(b.Id, out cb))
                    continue;
                var localStorage = b.BuildingInfo.LocalStorage;
                if (localStorage != null)
                {
                    localStorage.Substract(cb.CollectedResources);
                    User.Resources.Add(cb.CollectedResources);
                }
            }
        }

        /// <summary>
        /// Only entries whose click id is above the sector's current counter are replayed. Each is
        /// collected from its building's storage again and put back into ClickedBuildings with its
        /// old id. The loop stops at the first building that yields nothing, so later entries are
        /// left out.
        /// </summary>
        public void UndoPurgeClickedBuildings(List<ClickedBuildingInfo> clickedBuildings)
        {
            var notProcessedClickedBuildings = clickedBuildings
                .Where(b => b.ClickId.HasValue && b.ClickId.Value > Sector.LastResourceBuildingClickId).ToList();

            if (notProcessedClickedBuildings.Count == 0)
                return;

            foreach (var clickedBuilding in notProcessedClickedBuildings)
            {
                var building = GetBuilding(clickedBuilding.BuildingId);

                var resources = ChangeLocalStorage(building);
                if (resources == null)
                    return;

                if (!clickedBuilding.ClickId.HasValue)
                    throw new ArgumentException("click id must has value");

                AddToRequestDto(building, clickedBuilding.ClickId.Value, resources);
            }

        }

        public List<ClickedBuildingInfo> PurgeClickedBuildings()
        {
            // Null means there is nothing to send: either no clicks are pending, or one of them is
            // on a building that was collected too recently.
            if(ClickedBuildings.Count == 0)
                return null;

            var resourceCollectInterval = AppModel.Settings.Features.LocalStorage.MinimumCollectionIntervalMinutes;
            // All entries are checked before any is changed, so one early building keeps the whole
            // batch pending. Example: with a minimum of 5 minutes, a building collected 4 minutes
            // ago gives 4 ≤ 5, and the method returns null with ClickedBuildings intact; exactly 5
            // minutes also fails.
            foreach (var clickedBuilding in ClickedBuildings)
            {
                var cb = clickedBuilding.Value;
                var building = cb.Building;

                if(building.BuildingInfo.LastTimeCollected.HasValue)
                {
                    var interval = User.Normalization.Time - building.BuildingInfo.LastTimeCollected.Value;

                    if (interval <= TimeSpan.FromMinutes(resourceCollectInterval))
                    {
                        Log.Warn("PurgeClickedBuildings: ClickedBuilding wasn't added: interval <= minInterval");
                        return null;
                    }
                }
            }

            var result = new List<ClickedBuildingInfo>();

            // Stamps every building as collected now and hands all entries to the caller, emptying
            // the pending record.
            foreach(var clickedBuilding in ClickedBuildings)
            {
                var cb = clickedBuilding.Value;
                cb.Building.BuildingInfo.LastTimeCollected = User.Normalization.Time;
                result.Add(cb);
            }

            ClickedBuildings.Clear();

            // Orders by click id. An entry with no id compares equal to anything, so its position
            // is not fixed.
            result.Sort((lhs, rhs) => {
                if (lhs.ClickId != null && rhs.ClickId != null)
                    return lhs.ClickId.Value.CompareTo(rhs.ClickId.Value);
                return 0;
            });

            return result;
       }

        public void StartUpgrade(SceneObject obj)
        {
            OnBuildingUpgradeStarted.Enqueue(obj);
        }

        /// <summary>
        /// Adds the object to the scene, takes its type off the shop tabs, then raises the event
        /// and fills the slot.
        /// </summary>
        public void PlaceObject(SceneObject obj)
        {
            Scene.SceneObjects.Add(obj);
            User.Buying.TryRemoveFromShopTabs(obj.Type);
            OnObjectAdded(obj);
        }

        public void RemoveSceneObject(SceneObject obj)
        {
            Scene.SceneObjects.Remove(obj);
            User.Buying.TryAddToShopTabs(obj.Type);
            OnObjectRemoved(obj);
        }

        /// <summary>
        /// Does not touch Scene.SceneObjects; PlaceObject adds to the list before calling this.
        /// </summary>
        public void OnObjectAdded(SceneObject obj)
        {
            OnBuildingsAdded.Enqueue(obj);
            SlotsForSceneObjects[obj.GraphicsInfo.SlotId] = obj;
        }

        /// <summary>
        /// Clears the slot by setting it to null rather than removing the key, so the slot stays
        /// known as empty.
        /// </summary>
        public void OnObjectRemoved(SceneObject obj)
        {
            OnBuildingsRemoved.Enqueue(obj);
            SlotsForSceneObjects[obj.GraphicsInfo.SlotId] = null;
        }

    }
}
