/*
 * Shows a clickable badge over a building on a sector slot and handles its click: the badge either
 * collects resources from a uranium mine or titanium shaft, or starts a repair of a broken
 * building. On each detail update, the building is sorted into a ClickerType and the result is
 * cached. Visibility is then decided for that type, and the icon and slot-kind properties are
 * refreshed only when the badge is shown. A click uses the cached type to choose a deferred
 * resource collection or a repair command. The view animation is restarted by setting
 * ClickerAnimationTrigger to false and then to true.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms;

namespace Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings
{
    public class SectorBuildingClickerContext : SectorBuildingUpgradeableContext
    {
        /// <summary>
        /// Written by SetClickerVisibility on every detail update and read by OnClickClicker, so a
        /// click acts on the classification from the latest refresh.
        /// </summary>
        private ClickerType _clickerType;

        public readonly BoolProperty IsBroken = new BoolProperty();
        public readonly IntProperty ResourceSlotKindId = new IntProperty();
        public readonly StringProperty ClickerTextValue = new StringProperty();
        public readonly BoolProperty ClickerAnimationTrigger = new BoolProperty();
        public readonly BoolProperty ClickerVisibility = new BoolProperty();
        public readonly IntProperty ClickerIconIndex = new IntProperty();

        protected override void UpdateDetails(UserReadContext user, SceneObject so)
        {
            base.UpdateDetails(user, so);
            IsBroken.Set(so.BuildingInfo.Broken);
            // Cleared on every update so that the next collection or repair can raise it again
            // from false to true.
            ClickerAnimationTrigger.Set(false);

            SetClickerVisibility(user, so);
        }

        private void SetClickerVisibility(UserReadContext user, SceneObject so)
        {
            _clickerType = GetClickerIconIndex(so);
            if (_clickerType == ClickerType.None)
            {
                ClickerVisibility.Set(false);
                return;
            }
            var clickerVisibility = false;
            switch (_clickerType)
            {
                case ClickerType.ResourceTitanimum:
                case ClickerType.ResourceUranium:
                    clickerVisibility = GetResourceBuildingsVisible(user, so);
                    break;
                case ClickerType.RepairTurrel:
                case ClickerType.RepairRobot:
                    // A repair badge needs all three conditions: the type can break, this instance
                    // is broken, and no construction is running.
                    clickerVisibility = so.Type.BuildingInfo.CanBeBroken && so.BuildingInfo.Broken && !so.ConstructionInfo.IsInProgress;
                    break;
            }
            ClickerVisibility.Set(clickerVisibility);
            // Reads the value just set, so a hidden badge keeps its previous icon and slot-kind
            // values.
            if (!ClickerVisibility)
                return;

            RefreshProperties(so);
        }

        protected bool GetResourceBuildingsVisible(UserReadContext user, SceneObject so)
        {
            return user.Sector.CanClickResourceBuilding(so);
        }

        protected virtual void RefreshProperties(SceneObject so)
        {
            // Uses the slot's kind, not the building's type, so an extractor rig on a Standard
            // slot falls to the default 0.
            ResourceSlotKindId.Set(GetResourceSlotIntKindId(_slot.KindId));
            ClickerIconIndex.Set((int) _clickerType);
        }

        /// <summary>
        /// Uranium and titanium map to resource badges. Gun turrets, missile turrets and the
        /// extractor rig get RepairTurrel even if their type cannot break, though visibility still
        /// checks CanBeBroken. Any other building gets RepairRobot only when its type can break.
        /// </summary>
        protected ClickerType GetClickerIconIndex(SceneObject so)
        {
            if (!so.IsBuilding)
                return ClickerType.None;

            switch (so.TypeId)
            {
                case BuildingTypeId.BuildingIdUraniumMine: return ClickerType.ResourceUranium;
                case BuildingTypeId.BuildingIdTitaniumShaft: return ClickerType.ResourceTitanimum;
                case BuildingTypeId.BuildingIdGunTurrets:
                case BuildingTypeId.BuildingIdMissileTurrets:
                case BuildingTypeId.BuildingIdExtractorRig:
                    return ClickerType.RepairTurrel;
                default:
                    return so.Type.BuildingInfo.CanBeBroken ? ClickerType.RepairRobot : ClickerType.None;
            }
        }

        protected override SectorSlotPos GetBuildingOffset(SceneObject so)
        {
            // A broken building uses the broken offsets of its current level, and a missing
            // coordinate becomes 0.
            if (!so.BuildingInfo.Broken)
                return base.GetBuildingOffset(so);
            
            var broken = so.Type.GraphicsInfo.GetLevelInfo(so.Level);
            return new SectorSlotPos(broken.BrokenOffsetX ?? 0, broken.BrokenOffsetY ?? 0);
        }

        private int GetResourceSlotIntKindId(SlotKindId slotKindId)
        {
            switch (slotKindId)
            {
                case SlotKindId.ResourceTitanium: return 0;
                case SlotKindId.ResourceUranium: return 1;
                case SlotKindId.ResourceCredits: return 2;
                // Any other kind falls back to 0, the same value as titanium.
                default: return 0;
            }
        }

        //eventHandlers

        public void OnClickClicker()
        {
            switch (_clickerType)
            {
                case ClickerType.None:
                    break;
                case ClickerType.ResourceTitanimum:
                case ClickerType.ResourceUranium:
                    // Collection runs later through the waiting view, so CollectClickerResources
                    // re-checks that the building is still bound.
                    AppViewModel.WaitingView.DoClickerAction(CollectClickerResources);
                    break;
                case ClickerType.RepairTurrel:
                case ClickerType.RepairRobot:
                    RepairBuilding();
                    break;
            }
        }

        private void CollectClickerResources()
        {
            // Nothing is collected when the slot is empty or the reference has been reset.
            if (!_buildingId.HasValue || _building.IsNull)
                return;
            // The edit session ends when this block is left, even on an early return.
            using (var user = AppModel.EditUser())
            {
                var building = _building.Get(user);
                // Aborts if the reference now resolves to a different building than the one
                // recorded at subscribe time.
                if (building.Id != _buildingId.Value)
                    return;
                ClickerAnimationTrigger.Set(false);
                Resources assigned;
                var isCollected = user.Sector.TryClickResourceBuilding(building, out assigned);
                // For example, an amount of 25.7 casts to 25, so the text becomes "+25" and the
                // badge hides. A collection that yields null or 0 shows the storage-full text and
                // keeps the badge. A failed collection changes no text, but the animation still
                // fires below.
                if (isCollected && assigned != null && (int) assigned.GetAny() != 0)
                {
                    ClickerTextValue.Set(string.Format("+{0}", (int) assigned.GetAny()));
                    ClickerVisibility.Set(false);
                }
                else if (isCollected)
                {
                    ClickerTextValue.SetLocalizedValue("forms-sectorResBuildingClicker-storageIsFull");
                }
                ClickerAnimationTrigger.Set(true);
            }
        }

        private void RepairBuilding()
        {
            // Hides the badge before the command runs, with the same false-then-true trigger as
            // collection.
            ClickerAnimationTrigger.Set(false);
            ClickerVisibility.Set(false);
            ClickerAnimationTrigger.Set(true);

            var cmd = new RepairBuildingCmd(_building);
            // On cancel or error, marking the context dirty forces a refresh that recomputes
            // visibility, so the badge returns if the building is still broken.
            cmd.IfCancelledOrError(cmd1 => MarkAsDirty()).Execute();
        }

        /// <summary>
        /// The numeric values are published as ClickerIconIndex. None (-1) never reaches it,
        /// because the properties are refreshed only when the badge is visible.
        /// </summary>
        protected enum ClickerType
        {
            None = -1,
            ResourceTitanimum = 0,
            ResourceUranium = 1,
            RepairTurrel = 2,
            RepairRobot = 3
        }
    }
}
