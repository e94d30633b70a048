/*
 * Builds the black-market items tab by filling one list of item view models per item group from
 * BlackMarketItemsProvider, always asking for buyable items only. The tab subscribes to the user's
 * black-market ItemsChanged event. Each Refresh runs LoadData and then SetParameters, in that
 * order. Several lists are updated only under conditions such as VIP data being present, the
 * player having a map position, or a gems lab existing; when those conditions fail, some lists
 * keep their earlier contents. Subclasses can change what is loaded by overriding LoadData and
 * GetIncreasePowerItems.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.BlackMarket.BoostItems;
using Assets.ViewModel.Base.Forms.BlackMarket.ForArmy;
using Assets.ViewModel.Base.Forms.BlackMarket.GemChestRemoval;
using Assets.ViewModel.Base.Forms.BlackMarket.MiscItems;
using Assets.ViewModel.Base.Forms.BlackMarket.Teleport;
using Assets.ViewModel.Base.Forms.BlackMarket.VIPItems;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
    public class ItemsTabContext : MultiTabContext<Categories>
	{
        /// <summary>
        /// Passed to the gem-removal query. It is cleared in SetParameters when there is no gems
        /// lab, and it is protected so derived tabs can set it.
        /// </summary>
        protected bool SlotKeyEnabled;
		public readonly ContextList<BlackMarketBoostItemContext> ConstructionItemsCollection = new ContextList<BlackMarketBoostItemContext>();
        public readonly ContextList<BlackMarketBoostItemContext> SendingTroopsBoostItemsCollection = new ContextList<BlackMarketBoostItemContext>();
        public readonly ContextList<BlackMarketTeleportItemContext> TeleportItemsCollection = new ContextList<BlackMarketTeleportItemContext>();
		public readonly ContextList<BlackMarketGemChestRemovalItemContext> GemChests = new ContextList<BlackMarketGemChestRemovalItemContext>();
        public readonly ContextList<BlackMarketGemChestRemovalItemContext> GemRemovals = new ContextList<BlackMarketGemChestRemovalItemContext>();
        public readonly ContextList<BlackMarketVipItemContext> VipActivators = new ContextList<BlackMarketVipItemContext>();
        public readonly ContextList<BlackMarketVipItemContext> VipPoints = new ContextList<BlackMarketVipItemContext>();
        public readonly ContextList<BlackMarketResetDailyItemContext> ResetDailyItemsCollection = new ContextList<BlackMarketResetDailyItemContext>();
        public readonly ContextList<BlackMarketCancelUnitItem> CancelUnitItemsCollection = new ContextList<BlackMarketCancelUnitItem>();
        public readonly ContextList<BlackMarketAutoHideItemContext> AutoHideItems = new ContextList<BlackMarketAutoHideItemContext>();
        public readonly ContextList<BlackMarketAdditionalRobberyItemContext> AdditionalRaidLocationsItems = new ContextList<BlackMarketAdditionalRobberyItemContext>();
        public readonly ContextList<BlackMarketIncreasePowerItemContext> IncreasePowerItems = new ContextList<BlackMarketIncreasePowerItemContext>();
        /// <summary>
        /// Shows the army item group. LoadData sets it to true when the cancel-unit list or the
        /// auto-hide list has at least one entry.
        /// </summary>
        public readonly BoolProperty ForArmyGroupVisibility = new BoolProperty();

		public ItemsTabContext(params GroupLink[] links) : base(links)
		{
		}

		protected override void Subscribe(UserReadContext user)
		{
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			// LoadData reads SlotKeyEnabled before SetParameters can clear it, so the flag that
			// SetParameters clears first takes effect in the gem-removal query on the next
			// refresh.
			LoadData(user);
            SetParameters(user);
        }

		protected virtual void LoadData(UserReadContext user)
		{
            AutoHideItems.Set(BlackMarketItemsProvider.GetAutoHideItems(user, BlackMarketItemsProvider.State.BuyableItems, ResourceTypeId.GoldMoney));
            ResetDailyItemsCollection.GetSetter<BlackMarketResetDailyItemContext, BlackMarketItemBaseContext.Parameters>(BlackMarketItemsProvider.GetResetDailyItems(user, BlackMarketItemsProvider.State.BuyableItems, ResourceTypeId.GoldMoney))
                .Set<BlackMarketResetDailyItemContext>();
            GemChests.Set(BlackMarketItemsProvider.GetGemChestItems(user, BlackMarketItemsProvider.State.BuyableItems));
            AdditionalRaidLocationsItems.Set(BlackMarketItemsProvider.GetAdditionalRaidLocationsItems(user, BlackMarketItemsProvider.State.BuyableItems));
            // Without loaded VIP data, neither VIP list is touched, and both keep whatever they
            // held before.
            if (user.Vip.HasData)
            {
                var vipLevel = user.Vip.VipLevel;
                // At VIP level 0 the activator list is not reset, so it keeps its previous
                // entries.
                if (vipLevel > 0)
                    VipActivators.Set(BlackMarketItemsProvider.GetVipActivators(user, vipLevel, BlackMarketItemsProvider.State.BuyableItems));
                // VIP points are offered only below the top level. For example, with 6 entries in
                // VipLevels (levels 0–5), level 5 fails 5 < 5 and gets an empty list. The list is
                // also empty when VipData is null.
                if (StaticData.Current.VipData != null && vipLevel < (StaticData.Current.VipData.VipLevels.Count - 1))
                    VipPoints.Set(BlackMarketItemsProvider.GetVipPoints(user, BlackMarketItemsProvider.State.BuyableItems));
                else
                    VipPoints.Set(Enumerable.Empty<BlackMarketItemBaseContext.Parameters>());
            }
            // A user with no map position gets an empty teleport list instead of a provider query.
            TeleportItemsCollection.Set(user.MapPos == null
                ? Enumerable.Empty<BlackMarketItemBaseContext.Parameters>()
                : BlackMarketItemsProvider.GetTeleportItems(user, BlackMarketItemsProvider.State.BuyableItems));
            CancelUnitItemsCollection.Set(BlackMarketItemsProvider.GetCancelUnitItems(user, BlackMarketItemsProvider.State.BuyableItems));
            // This has to run after both CancelUnitItemsCollection and AutoHideItems are set so
            // that their counts are current.
            ForArmyGroupVisibility.Set(CancelUnitItemsCollection.Count > 0 || AutoHideItems.Count > 0);
            // Gem removals are reloaded only while a gems lab building exists in the sector;
            // without one, the list is left as it was.
            if (user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdGemsLab) != null)
            {
                GemRemovals.Set(BlackMarketItemsProvider.GetGemRemovalItems(user, BlackMarketItemsProvider.State.BuyableItems, SlotKeyEnabled));
            }
		}



        protected void SetParameters(UserReadContext user)
        {
            IncreasePowerItems.Set(GetIncreasePowerItems(user));
            // Clearing the flag here affects the next LoadData call, not the one that just ran.
            if (user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdGemsLab) == null)
            {
                SlotKeyEnabled = false;
            }
        }

        /// <summary>
        /// Overridable hook that returns the gold-priced effect items whose ids are in the
        /// increase-power id set.
        /// </summary>
        protected virtual IEnumerable<BlackMarketItemBaseContext.Parameters> GetIncreasePowerItems(UserReadContext user)
        {
            return BlackMarketItemsProvider.GetEffectItems(user, BlackMarketItemsProvider.State.BuyableItems, ResourceTypeId.GoldMoney, BlackMarketItemsProvider.GetIncreasePowerIds());
        }
	}
}
