/*
 * Backs the proto-crystals tab of the black market. On each refresh it rebuilds seven lists of
 * item view models from the user's read context and static data, and it also holds a help toggle.
 * The caravan-boost and extra-favourite entries get this tab's MarkAsDirty as their after-purchase
 * callback. Subscribe registers the user's drawing-added and black-market item-changed events. The
 * overridable Get methods supply each list's source, so a subclass can change what is offered.
 */
using System.Collections.Generic;

namespace Assets.ViewModel.Base.Forms.BlackMarket.BlackCrystals
{
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Common.Contextes.Tabs;
    using Assets.ViewModel.Base.Forms.BlackMarket.BoostItems;
    using Assets.ViewModel.Base.Forms.BlackMarket.MiscItems;
    using Assets.ViewModel.Base.Forms.BlackMarket.ForArmy;

    public class BlackCrystalsContext : ConstantTabContext<Categories>
    {
        public readonly ContextList<BlackMarketCaravansBoostContext> CaravansBoosts = new ContextList<BlackMarketCaravansBoostContext>();
        public readonly ContextList<ExtraFavouriteUsersItemContext> ExtraFavouriteUsers = new ContextList<ExtraFavouriteUsersItemContext>();
        public readonly ContextList<BlackMarketSkillPointsContext> SkillPoints = new ContextList<BlackMarketSkillPointsContext>();
        public readonly ContextList<BlackMarketResetDailyItemContext> ResetDaily = new ContextList<BlackMarketResetDailyItemContext>();

        public readonly ContextList<BlackMarketAutoHideItemContext> AutoHideItems = new ContextList<BlackMarketAutoHideItemContext>();
        public readonly ContextList<BlackMarketIncreasePowerItemContext> IncreasePowerItems = new ContextList<BlackMarketIncreasePowerItemContext>();

        public readonly ContextList<BlackMarketDrawingContext> Drawings = new ContextList<BlackMarketDrawingContext>();

        public readonly BoolProperty ShowHelp = new BoolProperty();

        /// <summary>
        /// Fixed tab identity: this context reports the ProtoCrystals category whatever its state.
        /// </summary>
        public override Categories Data
        {
            get { return Categories.ProtoCrystals; }
        }

        /// <summary>
        /// Each time the tab is enabled, the help panel starts out hidden.
        /// </summary>
        protected override void OnEnabled()
        {
            ShowHelp.Set(false);
        }

        protected override void Subscribe(Assets.Model.Base.Gameplay.UserReadContext user)
        {
            Subscriber.Enable(user.Drawings.OnAdded);
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }

        /// <summary>
        /// Rebuilds every list from its source. Drawings also receives the user, because each
        /// drawing entry reads the user's own drawing progress in its Set.
        /// </summary>
        protected override void Refresh(Assets.Model.Base.Gameplay.UserReadContext user)
        {
            SkillPoints.Set(GetSkillPoints());
            ResetDaily.Set(GetResetDailyItems(user));
            AutoHideItems.Set(GetAutoHideItems(user));
            CaravansBoosts.Set(GetCaravansBoosts(user));
            IncreasePowerItems.Set(GetIncreasePowerItems(user));
            ExtraFavouriteUsers.Set(GetExtraFavouriteUserItems(user));
            Drawings.Set(user, GetDrawings(user));
        }

        /// <summary>
        /// Yields one entry per caravan capacity boost in the user's black-market data, produced
        /// lazily as the list consumes it. Each entry calls back into MarkAsDirty after a
        /// successful purchase.
        /// </summary>
        protected virtual IEnumerable<BlackMarketCaravansBoostContext.State> GetCaravansBoosts(Assets.Model.Base.Gameplay.UserReadContext user)
        {
            foreach (var caravanBoostType in user.NotNull(u => u.BlackMarket.ReadOnly.CaravanBoostAmounts))
            {
                yield return new BlackMarketCaravansBoostContext.State
                {
                    Type = caravanBoostType,
                    Callback = MarkAsDirty
                };
            }
        }

        protected virtual IEnumerable<ExtraFavouriteUsersItemContext.State> GetExtraFavouriteUserItems(Assets.Model.Base.Gameplay.UserReadContext user)
        {
            foreach (var extraFavouriteUserType in user.NotNull(u => u.BlackMarket.ReadOnly.ExtraFavoriteUsersBoostAmounts))
            {
                yield return new ExtraFavouriteUsersItemContext.State
                {
                    BoostType = extraFavouriteUserType,
                    Callback = MarkAsDirty
                };
            }
        }


        /// <summary>
        /// A single offer of one skill point; each yielded count becomes its own
        /// BlackMarketSkillPointsContext.
        /// </summary>
        protected virtual IEnumerable<int> GetSkillPoints()
        {
            yield return 1;
        }

        /// <summary>
        /// Takes the reset-daily items from the provider, limited to buyable items priced in black
        /// crystals; the auto-hide and increase-power lists use the same filter.
        /// </summary>
        protected virtual IEnumerable<BlackMarketItemBaseContext.Parameters> GetResetDailyItems(Assets.Model.Base.Gameplay.UserReadContext user)
        {
            return BlackMarketItemsProvider.GetResetDailyItems(user, BlackMarketItemsProvider.State.BuyableItems, Assets.Model.Base.Gameplay.Common.ResourceTypeId.BlackCrystals);
        }
        
        protected virtual IEnumerable<BlackMarketItemBaseContext.Parameters> GetAutoHideItems(Assets.Model.Base.Gameplay.UserReadContext user)
        {
            return BlackMarketItemsProvider.GetAutoHideItems(user, BlackMarketItemsProvider.State.BuyableItems,
                    Assets.Model.Base.Gameplay.Common.ResourceTypeId.BlackCrystals);
        }

        protected virtual IEnumerable<BlackMarketItemBaseContext.Parameters> GetIncreasePowerItems(Assets.Model.Base.Gameplay.UserReadContext user)
        {
            // The increase-power list is the set of effect items whose ids are in the provider's
            // increase-power id set.
            return BlackMarketItemsProvider.GetEffectItems(user, BlackMarketItemsProvider.State.BuyableItems,
                    Assets.Model.Base.Gameplay.Common.ResourceTypeId.BlackCrystals,
                    BlackMarketItemsProvider.GetIncreasePowerIds());
        }

        /// <summary>
        /// Yields ids of technologies that have drawing info in static data but no drawing owned by
        /// the user. For example, from A (has drawing info, user owns the drawing), B (has drawing
        /// info, not owned) and C (no drawing info), only B's id is yielded.
        /// </summary>
        protected virtual IEnumerable<int> GetDrawings(Assets.Model.Base.Gameplay.UserReadContext user)
        {
            foreach (var technologyType in Assets.Model.Base.Gameplay.Static.StaticData.Current.ObjectTypesData.Technologies)
            {
                if (technologyType.DrawingInfo != null && !user.Drawings.HasDrawingForTechnology(technologyType.Id))
                    yield return technologyType.Id;
            }
        }

        /// <summary>
        /// Toggles help visibility; OnEnabled resets it to hidden.
        /// </summary>
        public void OnShowHelp()
        {
            ShowHelp.Set(!ShowHelp.Read());
        }
    }
}
