/*
 * Binds one sector slot, and the building on it if there is one, to properties the view reads:
 * slot geometry and kind, building sprite info, state, offset and selection. Subscribe records the
 * building's id and a user reference, or clears both for an empty slot. Refresh checks whether the
 * slot's building still matches what was recorded. If it no longer matches, Refresh clears
 * Building and resubscribes, and the next refresh rebuilds it. Otherwise it updates the slot, then
 * either the full building info or only state and offset, then calls the ResetDetails or
 * UpdateDetails hooks that subclasses override. Click opens either the building form or the shop
 * form for the slot.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.ViewModel.Base.Forms.BuildingShop;
using UnityEngine;

namespace Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings
{
    public class SectorBuildingInfoContext : RefreshableContext, ISettableContext<SlotInfo>
    {
        public enum BuildingState
        {
            None,
            Normal,
            Broken,
            Upgrading,
            Notifying
        }

        /// <summary>
        /// A snapshot published through Building. It is replaced only when the building's identity
        /// changes; state and offset changes go to their own properties afterwards.
        /// </summary>
        public class SectorBuildingInfo
        {
            public long BuildingId;
            public int TypeId;
            public int Level;
            public string FirstLvlSpriteName;
            public string SpriteName;
            public bool AnimationEnabled;
            public SectorSlotPos InitialOffset;
            public BuildingState InitState;
        }

        protected SlotInfo _slot;
        /// <summary>
        /// Set during Subscribe; null means the slot was empty at that time.
        /// </summary>
        protected long? _buildingId;
        protected UserRef<SceneObject> _building = new UserRef<SceneObject>();

        public readonly Property<SectorBuildingInfo> Building = new Property<SectorBuildingInfo>();
        public readonly Property<BuildingState> State = new Property<BuildingState>();
        public readonly Property<SectorSlotPos> Offset = new Property<SectorSlotPos>();
        public readonly Property<SectorSlotInfo> Slot = new Property<SectorSlotInfo>();
        public readonly BoolProperty ShowSelection = new BoolProperty();

        public SectorBuildingInfoContext() { }

        /// <summary>
        /// Every call resubscribes, even with the same slot instance.
        /// </summary>
        public void Set(SlotInfo slot)
        {
            _slot = slot;
            MarkAsDirtyAndResubscribe();
        }

        protected override sealed void Subscribe(UserReadContext user)
        {
            if (_slot == null)
                return;

            var building = user.Sector.GetBuildingOnSlot(_slot.Id);
            if (building == null)
            {
                _buildingId = null;
                // Clearing both makes Refresh and Click treat the slot as empty.
                _building.Reset();
                SubscribeSlot(user, _slot.Id);
            }
            else
            {
                _buildingId = building.Id;
                _building = new UserRef<SceneObject>(user, building);
                SubscribeBuilding(user, building);
            }

        }
        
        protected virtual void SubscribeSlot(UserReadContext user, int slotId)
        {
            Subscriber.Enable<SceneObject>(user.Sector.OnBuildingsAdded, obj => _slot.Id == obj.GraphicsInfo.SlotId);
        }

        protected virtual void SubscribeBuilding(UserReadContext user, SceneObject so)
        {
            // The filter reads the _buildingId field when the event fires, not a copy taken here.
            Subscriber.Enable<SceneObject>(user.Sector.OnBuildingsRemoved, objectId => _buildingId == objectId.Id);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnTypeChanged);
        }

        protected override sealed void Refresh(UserReadContext user)
        {
            if (_slot == null)
                return;

            var building = user.Sector.GetBuildingOnSlot(_slot.Id);

            // A mismatch means one of these: the building vanished, a building appeared, the id
            // differs, or the type differs from the published info. For example, recorded id 5
            // against current id 7 clears Building and resubscribes.
            if (building == null && _buildingId.HasValue
                || building != null && !_buildingId.HasValue
                || building != null && (building.Id != _buildingId.Value
                || building != null && Building.Value != null && Building.Value.TypeId != building.TypeId))
            {
                Building.Set(null);
                MarkAsDirtyAndResubscribe();
                return;
            }
            // Runs before UpdateBuilding because GetBuildingChanged writes Slot.Value.Name and
            // needs Slot.Value set.
            UpdateSlot();
            if (!_buildingId.HasValue || building == null)
            {
                ResetDetails();
                return;
            }
            UpdateBuilding(building);
            UpdateDetails(user, building);
            if (Building.Value != null)
                Building.Value.AnimationEnabled = AppModel.Settings.AnimationEnabled == SettingState.Enabled;
        }

        protected void UpdateSlot()
        {
            // Rebuilt only when missing or bound to another slot id. For example, slot 12 is named
            // "Slot#12", and its size is looked up by the numeric value of its kind.
            if (Slot.Value == null || Slot.Value.SlotId != _slot.Id)
                Slot.Set(new SectorSlotInfo()
                {
                    SlotId = _slot.Id,
                    Name = "Slot#" + _slot.Id,
                    PositionOnSector = new SectorSlotPos(_slot),
                    SlotSize = StaticData.Current.SlotData.SlotSizes[(int) _slot.KindId],
                    SlotKind = GetSlotKind(_slot)
                });
        }

        protected void UpdateBuilding(SceneObject so)
        {
            // A changed building gets a full new info object, carrying its initial state and
            // offset; otherwise only State and Offset are refreshed.
            if (GetBuildingChanged(so))
            {
                Building.Set(GetBuildingInfo(so));
            }
            else
            {
                State.Set(GetBuildingState(so));
                Offset.Set(GetBuildingOffset(so));
            }
        }
        
        protected virtual void ResetDetails()
        {
            
        }

        protected virtual void UpdateDetails(UserReadContext user, SceneObject so)
        {
            
        }

        protected virtual SectorBuildingInfo GetBuildingInfo(SceneObject so)
        {
            if (!_buildingId.HasValue)
                return null;
            var spriteName = GetBuildingSpriteName(so);
            // The level-1 sprite name is kept alongside the current level's sprite.
            var firstLvlSpriteName = GetBuildingSpriteName(so, 1);
            var building = new SectorBuildingInfo
            {
                BuildingId = so.Id,
                SpriteName = spriteName,
                FirstLvlSpriteName = firstLvlSpriteName,
                InitialOffset = GetBuildingOffset(so),
                TypeId = so.TypeId,
                Level = so.Level,
                InitState = GetBuildingState(so)
            };
            return building;
        }

        protected virtual BuildingState GetBuildingState(SceneObject so)
        {
            BuildingState state;

            // Only Broken or Normal come from here; the other states are left to overrides.
            if (so.BuildingInfo.Broken)
                state = BuildingState.Broken;
            else
                state = BuildingState.Normal;
            return state;
        }

        protected virtual SectorSlotPos GetBuildingOffset(SceneObject so)
        {
            var building = so.Type.GraphicsInfo.GetLevelInfo(so.Level);
            // A missing offset coordinate becomes 0.
            return new SectorSlotPos(building.OffsetX ?? 0, building.OffsetY ?? 0);
        }

        protected virtual bool GetBuildingChanged(SceneObject so)
        {
            if (!_buildingId.HasValue)
                return true;
            // Changed when no info is published yet or the published info belongs to another
            // building id.
            var changed = Building.Value == null || _buildingId.Value != Building.Value.BuildingId;
            if (changed)
            {
                // For example, building 42 of type 3 on slot 12 is renamed
                // "Building#42[t_3,s_12]".
                Slot.Value.Name = string.Format("Building#{0}[t_{1},s_{2}]", so.Id, so.TypeId, _slot.Id);
            }
            return changed;
        }

        protected virtual string GetBuildingSpriteName(SceneObject so)
        {
            return so.Type.GraphicsInfo.GetLevelInfo(so.Level).FrameName;
        }

        protected virtual string GetBuildingSpriteName(SceneObject so, int lvl)
        {
            return so.Type.GraphicsInfo.GetLevelInfo(lvl).FrameName;
        }

        private SectorSlotInfo.SlotKinds GetSlotKind(SlotInfo slot)
        {
            if (slot == null)
                return SectorSlotInfo.SlotKinds.Default;
            switch (slot.KindId)
            {
                case SlotKindId.Decor: return SectorSlotInfo.SlotKinds.Decor;
                case SlotKindId.ResourceCredits: return SectorSlotInfo.SlotKinds.Credits;
                case SlotKindId.ResourceTitanium: return SectorSlotInfo.SlotKinds.Titanite;
                case SlotKindId.ResourceUranium: return SectorSlotInfo.SlotKinds.Uranium;
                case SlotKindId.Robots: return SectorSlotInfo.SlotKinds.Robots;
                case SlotKindId.Turrets: return SectorSlotInfo.SlotKinds.Turrets;
                // Gate, Standard and the other unlisted kinds all map to Default.
                default: return SectorSlotInfo.SlotKinds.Default;
            }
        }

        public void Click()
        {
            // Clicking hides the selection first, then opens the building form if a building is
            // bound, otherwise the shop form for this slot.
            if (ShowSelection.Value)
                ToggleSelection(false);
            if (_buildingId.HasValue)
                OpenBuildingInfo();
            else OpenSlotInfo();
        }

        protected virtual void OpenBuildingInfo()
        {
            AppViewModel.Forms.OpenBuilding(_building);
        }

        protected virtual void OpenSlotInfo()
        {
            AppViewModel.Forms.Open(FormType.BuildingShopForm, new BuildingShopContext.State
            {
                SlotId = _slot.Id
            });
        }

        public void ToggleSelection(bool show)
        {
            ShowSelection.Set(show);
        }
    }
}
