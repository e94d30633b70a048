/*
 * Builds the black market resources view: three resource kit lists by resource type, resource
 * acceleration and consumption boost lists, a construction blocks flag and one text line about the
 * daily kit limit. Refresh loads the lists first and then sets the limit text. That text shows how
 * many kits can still be bought. Once the bought count equals the daily maximum for the user's
 * level band, it shows the time until the next server day instead. Subscribe enables a normalized
 * subscription that keeps this countdown running, and RefreshOnNormalized turns it off when the
 * time runs out.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;
using System;
using System.Linq;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
    public class BlackMarketResourcesContext : MultiTabContext<Categories>
    {
        public readonly ContextList<BlackMarketResourceBoostContext> ResourceAccelerationCollection =
            new ContextList<BlackMarketResourceBoostContext>();

        public readonly ContextList<BlackMarketConsumptionBoostItemContext> ConsumptionBoostsCollection =
            new ContextList<BlackMarketConsumptionBoostItemContext>();

        public readonly ContextList<BlackMarketResourcesItemsContext> UraniumKitCollection =
            new ContextList<BlackMarketResourcesItemsContext>();

        public readonly ContextList<BlackMarketResourcesItemsContext> TitaniteKitCollection =
            new ContextList<BlackMarketResourcesItemsContext>();

        public readonly ContextList<BlackMarketResourcesItemsContext> MoneyKitCollection =
            new ContextList<BlackMarketResourcesItemsContext>();

        public readonly BoolProperty ShowConstructionBlocks = new BoolProperty();
        /// <summary>
        /// Holds either the remaining kit count or the time until buying unlocks, each after a
        /// localized label.
        /// </summary>
        public readonly StringProperty AvailableResourceKitsAmount = new StringProperty();


        public BlackMarketResourcesContext(params GroupLink[] groups) : base(groups)
        {
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.BlackMarket.ItemsChanged);

            var limit = GetLimit(user);
            // The countdown subscription is enabled only when the bought count exactly equals the
            // maximum; with no limit entry for the user's level it is never enabled.
            if (limit != null && user.BlackMarket.BoughtLimitedResourceItemsCount ==
                limit.MaxKitsBoughtPerDay)
            {
                Subscriber.EnableOnNormalized();
            }

            Subscriber.Enable(user.BlackMarket.ResourcePacksLimitChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            LoadData(user);
            SetParameters(user);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // A zero or negative span ends the countdown.
            if (GetLeftTimeToUnlockBuying(user) <= TimeSpan.Zero)
            {
                // Once the time has run out, the countdown stops and the label switches back to
                // the remaining-count text, using the current bought count.
                Subscriber.DisableOnNormalized();
                ShowResKitBuyingLimit(user, GetLimit(user));
                return;
            }

            ShowLeftTimeToUnlockBuing(user);
        }

        protected virtual void LoadData(UserReadContext user)
        {
            UraniumKitCollection.Set(BlackMarketItemsProvider.CreateResKitCollection(user, ResourceTypeId.Uranium));
            TitaniteKitCollection.Set(BlackMarketItemsProvider.CreateResKitCollection(user, ResourceTypeId.Titanite));
            MoneyKitCollection.Set(BlackMarketItemsProvider.CreateResKitCollection(user, ResourceTypeId.Money));

            // Both boost collections list only items in the BuyableItems state.
            ResourceAccelerationCollection.Set(BlackMarketItemsProvider.GetResourceAccelerationItems(user,
                                                   BlackMarketItemsProvider.State.BuyableItems));
            ConsumptionBoostsCollection.Set(BlackMarketItemsProvider.GetConsumptionBoostItems(user,
                                                BlackMarketItemsProvider.State.BuyableItems));
        }

        protected void SetParameters(UserReadContext user)
        {
            var limit = GetLimit(user);

            // Without a limit entry for the user's level the method returns here, so neither the
            // limit text nor ShowConstructionBlocks is updated.
            if (limit == null)
            {
                return;
            }

            if (user.BlackMarket.BoughtLimitedResourceItemsCount == limit.MaxKitsBoughtPerDay)
            {
                ShowLeftTimeToUnlockBuing(user);
            }
            else
            {
                ShowResKitBuyingLimit(user, limit);
            }

            ShowConstructionBlocks.Set(StaticData.Current.CheckCurrentConstructionBlocksQuantity(user));
        }

        private static ResourcesKitLimit GetLimit(UserReadContext user)
        {
            // Takes the first limit, in stored order, whose UpperUserLevel is at least the user's
            // level; with upper levels 10 and 20, a level 15 user gets the second entry and a
            // level 25 user gets null.
            return StaticData.Current.ResourcesKitsLimits.FirstOrDefault(
                l => user.Experience.Level <= l.UpperUserLevel);
        }

        /// <summary>
        /// Shows the label followed by MaxKitsBoughtPerDay minus the bought count, so a maximum of
        /// 5 with 3 bought shows 2; a null limit leaves the text as it was.
        /// </summary>
        private void ShowResKitBuyingLimit(UserReadContext user, ResourcesKitLimit limit = null)
        {
            if (limit == null)
            {
                return;
            }

            AvailableResourceKitsAmount.Set(string.Format("{0} {1}",
                                                          Model.Base.Common.Localization.Localizer.Instance.Localize("forms-blackMarket-items-resKitLimit-buyingLimit"),
                                                          limit.MaxKitsBoughtPerDay -
                                                          user.BlackMarket.BoughtLimitedResourceItemsCount));
        }

        private void ShowLeftTimeToUnlockBuing(UserReadContext user)
        {
            AvailableResourceKitsAmount.Set(string.Format("{0} {1}",
                                                          Model.Base.Common.Localization.Localizer.Instance.Localize("forms-blackMarket-items-resKitLimit-buyingAvailableIn"),
                                                          FormatHelper.GetDateTimeString(
                                                              GetLeftTimeToUnlockBuying(user),
                                                              DateFormatModes.Full, false, false, false, false)));
        }

        private static TimeSpan GetLeftTimeToUnlockBuying(UserReadContext user)
        {
            // Counts down to the start of the next UTC day of server time, measured from the
            // user's normalization time; at 21:30 UTC with the normalization time at that instant,
            // 2 hours 30 minutes remain.
            var nextAvaliableServerDate = AppModel.ServerTime.UtcNow.Date.AddDays(1);

            return nextAvaliableServerDate - user.Normalization.Time;
        }
    }
}
