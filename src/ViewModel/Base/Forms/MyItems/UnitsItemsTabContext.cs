/*
 * Fills the units tab of the owned-items view. FillData loads owned consumption boosts,
 * cancel-unit items and power-increase items into their lists, then sets ForArmyGroupVisibility
 * from the cancel list. Power-increase items depend on two feature flags, one for attack and one
 * for defense effect bonuses. All queries go through BlackMarketItemsProvider with OwnItemsOnly.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Effects;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.BlackMarket.BoostItems;
using Assets.ViewModel.Base.Forms.BlackMarket.ForArmy;
using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;

namespace Assets.ViewModel.Base.Forms.MyItems
{
    public class UnitsItemsTabContext : MyItemsBaseTabContext
    {
        #region Constructor

        /// <summary>
        /// The group link ties this tab to three categories: army power boosts, unit items and
        /// consumption boosts.
        /// </summary>
        public UnitsItemsTabContext() : base(
            new MultiTabContext<Categories>.GroupLink(Categories.ArmyPowerBoosts, Categories.Unitsitems, Categories.ConsumptionBoosts))
        {
        }
        #endregion

        #region ContextLists

        public readonly ContextList<BlackMarketItemBaseContext> ConsumptionBoostsCollection =
            new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> SendingTroopsBoostItemsCollection =
            new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> CancelUnitItemsCollection =
            new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> IncreasePowerItems =
            new ContextList<BlackMarketItemBaseContext>();
        /// <summary>
        /// Holds whether the for-army group is shown; FillData sets it from the cancel-unit list
        /// only.
        /// </summary>
        public readonly BoolProperty ForArmyGroupVisibility = new BoolProperty();

        #endregion

        #region Overrides of MyItemsBaseTabContext

        protected override void FillData(UserReadContext user)
        {
            ConsumptionBoostsCollection.GetSetter(GetConsumptionBoostsList(user)).Set<BlackMarketConsumptionBoostItemContext>();

            CancelUnitItemsCollection.GetSetter(GetCancelUnitItemsList(user))
                .Set<BlackMarketCancelUnitItem>();
            IncreasePowerItems.GetSetter(GetIncreasePowerItems(user)).Set<BlackMarketIncreasePowerItemContext>();
            // This must run after the cancel-unit list is filled, because it reads that list's
            // Count: one or more items gives true, none gives false.
            ForArmyGroupVisibility.Set(CancelUnitItemsCollection.Count > 0);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Virtual, so a subclass can replace how power items are gathered. Attack-bonus items are
        /// added before defense-bonus items, each only when its feature flag is on; with both flags
        /// off the result is an empty list. Because the list is built eagerly, the flags are read
        /// once, on each call.
        /// </summary>
        protected virtual IEnumerable<BlackMarketItemBaseContext.Parameters> GetIncreasePowerItems(UserReadContext user)
        {
            var list = new List<BlackMarketItemBaseContext.Parameters>();
            if (Assets.Model.Base.AppModel.Settings.Features.BlackMarket.EffectAttackPowerBonusEnabled)
            {
                // The same query is made for each effect type, with null passed as the third
                // argument and only the EffectTypeId changed.
                list.AddRange(BlackMarketItemsProvider.GetEffectItems(user, BlackMarketItemsProvider.State.OwnItemsOnly,
                    null, EffectTypeId.UserAttackPowerBonus));
            }
            if (Assets.Model.Base.AppModel.Settings.Features.BlackMarket.EffectDefensePowerBonusEnabled)
            {
                list.AddRange(BlackMarketItemsProvider.GetEffectItems(user, BlackMarketItemsProvider.State.OwnItemsOnly,
                  null, EffectTypeId.UserDefensePowerBonus));
            }
            return list;
        }

        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetConsumptionBoostsList(UserReadContext user)
        {
            return BlackMarketItemsProvider.GetConsumptionBoostItems(user, BlackMarketItemsProvider.State.OwnItemsOnly);
        }

        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetBoostsSendingTroopsList(UserReadContext user)
        {
            return BlackMarketItemsProvider.GetSendTroopsBoostItems(user, BlackMarketItemsProvider.State.OwnItemsOnly);
        }

        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetCancelUnitItemsList(UserReadContext user)
        {
            return BlackMarketItemsProvider.GetCancelUnitItems(user, BlackMarketItemsProvider.State.OwnItemsOnly);
        }

        #endregion
    }
}
