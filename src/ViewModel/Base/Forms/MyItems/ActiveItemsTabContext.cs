/*
 * Builds the active-items tab, which sorts the user's effects into four groups: units, sector,
 * resources and misc. Refresh first has FillData take one snapshot of all effects and run it
 * through the four static classifier methods. The classifiers yield effects of the types they
 * list, and two types also need a feature flag plus a matching black-market offer. The three
 * counters come from that result. The expired counter is read from the filled lists, so FillData
 * must run first. Hiding expired items runs a command and marks the tab dirty when it finishes.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Effects;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Effects.Commands;

namespace Assets.ViewModel.Base.Forms.MyItems
{
    public class ActiveItemsTabContext : ConstantTabContext<Categories>
    {
        // Data
		public readonly ContextList<ActiveEffectItemContext> UnitsItems = new ContextList<ActiveEffectItemContext>();
		public readonly ContextList<ActiveEffectItemContext> SectorItems = new ContextList<ActiveEffectItemContext>();
		public readonly ContextList<ActiveEffectItemContext> ResourcesItems = new ContextList<ActiveEffectItemContext>();
		public readonly ContextList<ActiveEffectItemContext> MiscItems = new ContextList<ActiveEffectItemContext>();

        // Properties
        public readonly IntProperty ActiveItemsCount = new IntProperty();
        public readonly IntProperty AllItemsCount = new IntProperty();
        public readonly IntProperty ExpiredItemsCount = new IntProperty();
        
        /// <summary>
        /// This tab always reports the ActiveItems category.
        /// </summary>
        public override Categories Data
        {
            get { return Categories.ActiveItems; }
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Effect.OnEffectsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            FillData(user);
            // This count comes straight from GetAllActiveEffects, not from the four lists, so it
            // can differ from AllItemsCount.
            ActiveItemsCount.Set(user.Effect.GetAllActiveEffects().Count());
            // update counter for expired effects
            ExpiredItemsCount.Set(((IEnumerable<ActiveEffectItemContext>)UnitsItems).Union(SectorItems).Union(ResourcesItems).Union(MiscItems).Where(context => context.IsExpired).Count());
        }

		protected void FillData(UserReadContext user)
        {
			// Materialised once so the four classifiers each iterate the same snapshot rather than
			// calling GetAllEffects repeatedly.
			List<EffectItem> userReadEffects = user.Effect.GetAllEffects().ToList();

			UnitsItems.Set(GetUnitsActiveEffects(userReadEffects));
			SectorItems.Set(GetSectorActiveEffects(userReadEffects));
			ResourcesItems.Set(GetResourcesActiveEffects(userReadEffects));
			MiscItems.Set(GetMiscActiveEffects(userReadEffects));

			// Effects whose type no classifier lists are left out of every group and of this
			// total.
			AllItemsCount.Set(UnitsItems.Count + SectorItems.Count + ResourcesItems.Count +
							  MiscItems.Count);
        }

        /// <summary>
        /// On button click - remove all effects, wich are expired
        /// </summary>
        public void OnHideAllExpired()
        {
            var cmd = new RemoveFinishedStatesCmd();
            // The tab is marked dirty only after the command finishes, so the Refresh that follows
            // sees the removed effects gone.
            cmd.IfFinished(MarkAsDirty).Execute();
        }

        /// <summary>
        /// A lazy iterator that streams effects of the listed types and skips all others. It is run
        /// when ContextList.Set enumerates it.
        /// </summary>
        public static IEnumerable<EffectItem> GetUnitsActiveEffects(IEnumerable<EffectItem> effects)
        {
            foreach (EffectItem effect in effects)
            {
                switch (effect.TypeId)
                {
                    case EffectTypeId.UserTroopsSpeedBonus:
                    case EffectTypeId.UserAttackPowerBonus:
                    case EffectTypeId.UserDefensePowerBonus:
                    case EffectTypeId.SectorDefensePowerBonus:
                        yield return effect;
                        break;

                    // This effect appears in the units group only when resource boosts are enabled
                    // and the black market lists at least one ResourceBoostItems entry. The check
                    // runs again for each matching effect.
                    case EffectTypeId.MoneyConsumptionReduce:
                        if (AppModel.Settings.Features.NewResourceBoostsEnabled && StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[(int)BlackMarketItemTypeId.ResourceBoostItems].Count > 0)
                        {
                            yield return effect;
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        public static IEnumerable<EffectItem> GetSectorActiveEffects(IEnumerable<EffectItem> effects)
        {
            foreach (EffectItem effect in effects)
            {
                switch (effect.TypeId)
                {
                    case EffectTypeId.UserFullProtection:
                    case EffectTypeId.UserProtectionIntelligence:
                        yield return effect;
                        break;

                    // Shown only when auto-hide is enabled and the black market's EffectItems
                    // include an offer with this same effect type; otherwise it falls into no
                    // group.
                    case EffectTypeId.UserAutoMoveTroopsBunker:
                        if (AppModel.Settings.Features.UnitAutoHideEnabled && StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[(int) BlackMarketItemTypeId.EffectItems].Any(item => item.EffectData.TypeId == EffectTypeId.UserAutoMoveTroopsBunker))
                        {
                            yield return effect;
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Resource boosts and location protection effects are returned without any feature check.
        /// </summary>
        public static IEnumerable<EffectItem> GetResourcesActiveEffects(IEnumerable<EffectItem> effects)
        {
            foreach (EffectItem effect in effects)
            {
                switch (effect.TypeId)
                {
                    case EffectTypeId.LocationMineBoost:
                    case EffectTypeId.LocationFullProtection:
                    case EffectTypeId.AutoClickerResources:
                    case EffectTypeId.UraniumMiningBoost:
                    case EffectTypeId.TitaniteMiningBoost:
                    case EffectTypeId.MoneyMiningBoost:
                        yield return effect;
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Caravan speed and caravan capacity effects make up the misc group; every other type is
        /// skipped.
        /// </summary>
        public static IEnumerable<EffectItem> GetMiscActiveEffects(IEnumerable<EffectItem> effects)
        {
            foreach (EffectItem effect in effects)
            {
                switch (effect.TypeId)
                {
                    case EffectTypeId.UserCaravanSpeedBonus:
                    case EffectTypeId.CapacityCaravans:
                        yield return effect;
                        break;

                    default:
                        break;
                }
            }
        }
    }
}
