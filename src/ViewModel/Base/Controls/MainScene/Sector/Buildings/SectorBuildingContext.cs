/*
 * Holds one slot's inner building context and swaps it for the kind that fits the building now on
 * the slot: plain, leveled, upgradeable, clicker or special clicker. Set stores the slot and
 * requests a resubscribe. Subscribe listens for removal or a type change of the current building,
 * or for a building added to an empty slot. Refresh works out the needed kind and creates a new
 * inner context only when the kind differs from the one held. It passes the slot to the inner
 * context on every refresh, and that context then runs its own subscriptions.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings
{
    public class SectorBuildingContext : RefreshableContext, ISettableContext<SlotInfo>
    {
        public enum SectorBuildingContextType
        {
            Default,
            Leveled,
            Upgradeable,
            WithClicker,
            WithSpecialClicker
        }
        
        /// <summary>
        /// Records the kind of the inner context held. Refresh updates it before calling
        /// CreateNewContext, which reads it.
        /// </summary>
        public SectorBuildingContextType ContextType { get; private set; }

        private SlotInfo _slot;
        public readonly VariableContext<SectorBuildingInfoContext> Context = new VariableContext<SectorBuildingInfoContext>(null);
        
        /// <summary>
        /// Leaves Context null until the first Refresh with a slot, and ContextType at Default.
        /// </summary>
        public SectorBuildingContext(){}
        
        public SectorBuildingContext(SectorBuildingContextType startType)
        {
            ContextType = startType;
            // Builds the inner context at once from the given kind, before any slot is set.
            Context.SetValue(CreateNewContext());
        }

        public void Set(SlotInfo value)
        {
            // The cast forces reference comparison, so only the same instance is ignored; an equal
            // but distinct SlotInfo still resubscribes.
            if((object)_slot == value)
                return;
            _slot = value;
            MarkAsDirtyAndResubscribe();
        }

        protected override sealed void Subscribe(UserReadContext user)
        {
            if (_slot == null)
                return;

            var building = user.Sector.GetBuildingOnSlot(_slot.Id);
            if (building != null)
            {
                // Copied into a local so the removal filter matches the building seen at subscribe
                // time.
                var buildingId = building.Id;
                Subscriber.Enable<SceneObject>(user.Sector.OnBuildingsRemoved, objectId => buildingId == objectId.Id);
                Subscriber.Enable(building.ConstructionInfo.Constructable.OnTypeChanged);
            }
            else
            {
                // An empty slot waits for an added building whose graphics slot id matches this
                // slot.
                Subscriber.Enable<SceneObject>(user.Sector.OnBuildingsAdded, obj => _slot.Id == obj.GraphicsInfo.SlotId);
            }
        }

        protected override sealed void Refresh(UserReadContext user)
        {
            if (_slot == null)
                return;

            var neededContextType = GetCurrentNeededContextType(user, _slot);

            // For example, a titanium slot whose building is removed goes from WithClicker to
            // Default, so a plain SectorBuildingInfoContext replaces the clicker context.
            var shouldReset = Context.Value == null || neededContextType != ContextType;
            // Must be assigned before CreateNewContext, which switches on it.
            ContextType = neededContextType;
            var context = shouldReset ? CreateNewContext() : Context.Value;
            // Called on a reused context as well, which makes it resubscribe on every outer
            // refresh.
            context.Set(_slot);
            Context.SetValue(context);
        }

        protected virtual SectorBuildingContextType GetCurrentNeededContextType(UserReadContext user, SlotInfo slot)
        {
            if (slot == null)
                return SectorBuildingContextType.Default;

            var building = user.Sector.GetBuildingOnSlot(slot.Id);
            // An empty slot always uses the plain context, whatever its kind.
            if (building == null)
                return SectorBuildingContextType.Default;
            switch (slot.KindId)
            {
                case SlotKindId.Decor: return SectorBuildingContextType.Default;
                case SlotKindId.Gate: return SectorBuildingContextType.Leveled;
                case SlotKindId.CommandCenter:
                case SlotKindId.Bunker:
                case SlotKindId.ResourceCredits:
                case SlotKindId.Consulate:
                case SlotKindId.Hospital:
                    return SectorBuildingContextType.Upgradeable;
                case SlotKindId.ResourceTitanium:
                case SlotKindId.ResourceUranium:
                case SlotKindId.Turrets:
                case SlotKindId.Robots:
                    return SectorBuildingContextType.WithClicker;
                case SlotKindId.Standard:
                    // On a Standard slot the building type decides: the extractor rig gets a
                    // clicker, five types get a special clicker, and any other type is
                    // upgradeable.
                    switch (building.TypeId)
                    {
                        case BuildingTypeId.BuildingIdExtractorRig: return SectorBuildingContextType.WithClicker;
                        case BuildingTypeId.BuildingIdResearchCenter:
                        case BuildingTypeId.BuildingIdIndustrialRadar:
                        case BuildingTypeId.BuildingIdSkillPointCenter:
                        case BuildingTypeId.BuildingIdBioreactor:
                        case BuildingTypeId.BuildingIdLogisticsCenter:
                            return SectorBuildingContextType.WithSpecialClicker;
                    }
                    return SectorBuildingContextType.Upgradeable;
                default:
                    return SectorBuildingContextType.Default;
            }
        }
        
        protected virtual SectorBuildingInfoContext CreateNewContext()
        {
            switch (ContextType)
            {
                case SectorBuildingContextType.WithSpecialClicker: return new SectorBuildingSpecialClickerContext();
                case SectorBuildingContextType.WithClicker: return new SectorBuildingClickerContext();
                case SectorBuildingContextType.Upgradeable: return new SectorBuildingUpgradeableContext();
                case SectorBuildingContextType.Leveled: return new SectorBuildingLeveledContext();
                default: return new SectorBuildingInfoContext();
            }
        }
    }
}
