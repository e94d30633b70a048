/*
 * Builds the view-model for the black market items form: it fills the item lists, sets the
 * visibility flags and chooses the open tab. Refresh runs LoadData and then SetParameters.
 * LoadData fills every collection from BlackMarketItemsProvider and computes SlotKeyEnabled, and
 * SetParameters reads the gem-removal list that LoadData has just built. When the player's daily
 * resource-kit limit is used up, Subscribe turns on normalized refreshes, and RefreshOnNormalized
 * updates a countdown until the next day begins. Set(State) can force a reload and pick a tab, and
 * the OnShow methods switch between the resource panes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Assets.Model.Base.AppModel;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket.BoostItems;
using Assets.ViewModel.Base.Forms.BlackMarket.GemChestRemoval;
using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;
using Assets.ViewModel.Base.Forms.BlackMarket.Teleport;
using Assets.ViewModel.Base.Forms.BlackMarket.VIPItems;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
    public class BlackMarketItemsContext : RefreshableContext
    {
        /// <summary>
        /// Only Resource and Contruction get their own tab in SetVisibilityGroup; every other value
        /// opens the MiscItems tab.
        /// </summary>
        public enum Types
        {
            UpgradeItems,
            VipItems,
            InventoryKeys,
            Teleports,
            GemChests,
            GemRemovals,
            Skins,
            SpecialItems,
            ProtoCrystals,
            Artefacts,
            Resource,
            Contruction,
            MiscItems
        }

        /// <summary>
        /// Converted to int for TabIndex, so with default enum numbering Resource is 0, Contruction
        /// is 1 and MiscItems is 2.
        /// </summary>
        public enum Tab
        {
            Resource,
            Contruction,
            MiscItems
        }

        public enum ItemsResources
        {
            ResourceAcceleration,
            UraniumKits,
            TitaniteKits,
            MoneyKits
        }

        /// <summary>
        /// Request passed to Set; ForceRefresh is reset after it is used, so one State object
        /// forces only one reload.
        /// </summary>
        public class State
        {
            public bool ForceRefresh;
            public Types TabToOpen = Types.Resource;
        }

        /// <summary>
        /// Sentinel for ItemsVisibleGroup; it is the starting value and is restored whenever the
        /// context is disabled.
        /// </summary>
        protected const int HideAllGrops = -1;

        /// <summary>
        /// Cap on active gems, used to decide whether another slot activator can still be offered.
        /// </summary>
        private const int MaxPossibleGems = 3;

        /// <summary>
        /// Building type looked up in the user's sector to find the gems chamber.
        /// </summary>
        private const int GemsChamberBuildingType = 151;

        /// <summary>
        /// The app's feature settings as they stand when read.
        /// </summary>
        private static Model.Base.Common.Settings.FeatureSettings Features { get { return Model.Base.AppModel.Settings.Features; } }

        /// <summary>
        /// Computed in LoadData and passed to GetGemRemovalItems; SetParameters sets it to false
        /// when the sector has no gems chamber.
        /// </summary>
        protected bool SlotKeyEnabled;

        public readonly ContextList<BlackMarketResourceBoostContext> ResourceAccelerationCollection =
            new ContextList<BlackMarketResourceBoostContext>();

        public readonly ContextList<BlackMarketResourcesItemsContext> UraniumKitCollection =
            new ContextList<BlackMarketResourcesItemsContext>();

        public readonly ContextList<BlackMarketResourcesItemsContext> TitaniteKitCollection =
            new ContextList<BlackMarketResourcesItemsContext>();

        public readonly ContextList<BlackMarketResourcesItemsContext> MoneyKitCollection =
            new ContextList<BlackMarketResourcesItemsContext>();

        public readonly ContextList<BlackMarketConstructionItemContext> ConstructionBlocks =
            new ContextList<BlackMarketConstructionItemContext>();

        public readonly ContextList<BlackMarketBoostItemContext> ConstructionItemsCollection =
            new ContextList<BlackMarketBoostItemContext>();

        public readonly ContextList<BlackMarketBoostItemContext> SendingTroopsBoostItemsCollection =
            new ContextList<BlackMarketBoostItemContext>();

        public readonly ContextList<BlackMarketTeleportItemContext> TeleportItemsCollection =
            new ContextList<BlackMarketTeleportItemContext>();

        public readonly ContextList<BlackMarketGemChestRemovalItemContext> GemChests =
            new ContextList<BlackMarketGemChestRemovalItemContext>();

        public readonly ContextList<BlackMarketGemChestRemovalItemContext> GemRemovals =
            new ContextList<BlackMarketGemChestRemovalItemContext>();

        public readonly ContextList<BlackMarketVipItemContext> VipItems =
            new ContextList<BlackMarketVipItemContext>();

        public readonly ContextList<BlackMarketVipItemContext> VipActivators =
            new ContextList<BlackMarketVipItemContext>();

        public readonly ContextList<BlackMarketVipItemContext> VipPoints =
            new ContextList<BlackMarketVipItemContext>();

        public readonly BlackMarketSectorSkinsContext Skins = new BlackMarketSectorSkinsContext();

        public readonly BoolProperty ShowSendingTroopsBoosts = new BoolProperty();

        public readonly BoolProperty VipPointsEnabled = new BoolProperty();

        public readonly BoolProperty VipActivatorsEnabled = new BoolProperty();

        /// <summary>
        /// Starts true, so the acceleration pane is the one open at first.
        /// </summary>
        public readonly BoolProperty ShowAcc = new BoolProperty(true);

        public readonly BoolProperty ShowUranium = new BoolProperty();

        public readonly BoolProperty ShowTitanite = new BoolProperty();

        public readonly BoolProperty ShowMoney = new BoolProperty();

        public readonly BoolProperty ShowConstructionBlocks = new BoolProperty();

        public readonly BoolProperty GemsEnabled = new BoolProperty();

        public readonly BoolProperty GemRemovalsEnabled = new BoolProperty();

        /// <summary>
        /// Holds HideAllGrops until something sets another group.
        /// </summary>
        public readonly IntProperty ItemsVisibleGroup = new IntProperty(HideAllGrops);

        public readonly StringProperty AvailableResourceKitsAmount = new StringProperty();

        public readonly StringProperty ResourceTabName = new StringProperty();

        public readonly StringProperty ConstructionName = new StringProperty();

        /// <summary>
        /// Index of the open tab, written only by SetVisibilityGroup.
        /// </summary>
        public readonly IntProperty TabIndex = new IntProperty();

        protected override void Initialize(UserReadContext user)
        {
            ResourceTabName.SetLocalizedValue("forms-blackMarket-items-resourceTabName");
            ConstructionName.SetLocalizedValue("forms-blackMarket-items-constructionTabName");
        }

        protected override void OnDisabled()
        {
            ItemsVisibleGroup.Set(HideAllGrops);
        }

        /// <summary>
        /// Picks the first kit-limit tier in list order whose UpperUserLevel is at least the user's
        /// level. If today's purchases already equal that tier's daily maximum, normalized
        /// refreshes are turned on so the unlock countdown keeps updating.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
            Subscriber.Enable(user.BlackMarket.ResourcePacksLimitChanged);

            var currentResourceKitLimitData =
                StaticData.Current.ResourcesKitsLimits.FirstOrDefault(l => user.Experience.Level <= l.UpperUserLevel);

            if (currentResourceKitLimitData != null && user.BlackMarket.BoughtResourceItemsCount ==
                currentResourceKitLimitData.MaxKitsBoughtPerDay)
            {
                Subscriber.EnableOnNormalized();
            }
        }

        /// <summary>
        /// Replaces each collection with fresh provider data; the false argument is passed the same
        /// way to every provider call that takes it.
        /// </summary>
        protected virtual void LoadData(UserReadContext user)
        {
            UraniumKitCollection.Set(BlackMarketItemsProvider.CreateResKitCollection(user, ResourceTypeId.Uranium));
            TitaniteKitCollection.Set(BlackMarketItemsProvider.CreateResKitCollection(user, ResourceTypeId.Titanite));
            MoneyKitCollection.Set(BlackMarketItemsProvider.CreateResKitCollection(user, ResourceTypeId.Money));

            ResourceAccelerationCollection.Set(BlackMarketItemsProvider.GetResourceAccelerationItems(user, false));
            ConstructionItemsCollection.Set(BlackMarketItemsProvider.GetConstructionItems(user, false));

            // Without a map position the teleport list is set to null.
            TeleportItemsCollection.Set(user.MapPos == null ? null : BlackMarketItemsProvider.GetTeleportItems(user, false));

            ShowSendingTroopsBoosts.Set(Features.MovementBoostsEnabled);

            // When movement boosts are off, the troop-boost collection is not reloaded and keeps
            // whatever it held before.
            if (ShowSendingTroopsBoosts.Value)
            {
                SendingTroopsBoostItemsCollection.Set(BlackMarketItemsProvider.GetSendTroopsBoostItems(user, false));
            }

            GemChests.Set(BlackMarketItemsProvider.GetGemChestItems(user, false));
            ConstructionBlocks.Set(BlackMarketItemsProvider.GetConstructionBlocksItems(user, false));
            VipItems.Set(BlackMarketItemsProvider.GetVipItems(user, false));

            // Without VIP data, the VIP activators, points and their enabled flags keep their
            // previous values.
            if (user.Vip.HasData)
            {
                var vipLevel = user.Vip.VipLevel;

                if (vipLevel > 0)
                {
                    VipActivators.Set(
                        BlackMarketItemsProvider.GetVipActivators(user, vipLevel, false));
                }

                // VipLevels.Count - 1 is the highest level index. For example, with 11 levels a
                // user at level 10 gets an empty points list, so VipPointsEnabled becomes false.
                if (StaticData.Current.VipData != null &&
                    vipLevel < StaticData.Current.VipData.VipLevels.Count - 1)
                {
                    VipPoints.Set(BlackMarketItemsProvider.GetVipPoints(user, false));
                }
                else
                {
                    VipPoints.Set(new List<BlackMarketItemBaseContext.Parameters>());
                }

                VipActivatorsEnabled.Set(vipLevel > 0);
                VipPointsEnabled.Set(StaticData.Current.VipData != null && VipPoints.Count > 0);
            }

            // Example: with 1 active gem and no bought activators, the key is enabled because 1 <
            // 3. With 1 gem and one bought activator, slotsLeft is 2 and 2 > 1, so it stays
            // enabled. With two bought activators, 2 > 2 fails and it is disabled.
            var gems = user.Gem.ActiveGemsCount;
            var boughtSlots =
                user.BlackMarket.BoughtItems.Where(item => item.TypeId == BlackMarketItemId.SlotActivator).ToList();

            if (boughtSlots.Count == 0)
            {
                SlotKeyEnabled = gems < MaxPossibleGems;
            }
            else
            {
                var slotsLeft = MaxPossibleGems - gems;
                SlotKeyEnabled = slotsLeft > boughtSlots.Count;
            }

            GemRemovals.Set(BlackMarketItemsProvider.GetGemRemovalItems(user, false, SlotKeyEnabled));
        }

        /// <summary>
        /// Must run after LoadData, because GemRemovalsEnabled reads the GemRemovals list that
        /// LoadData fills.
        /// </summary>
        protected void SetParameters(UserReadContext user)
        {
            ShowConstructionBlocks.Set(StaticData.Current.CheckCurrentConstructionBlocksQuantity(user));

            var currentResourceKitLimitData =
                StaticData.Current.ResourcesKitsLimits.FirstOrDefault(l => user.Experience.Level <= l.UpperUserLevel);

            // Shows the countdown when the daily kit limit is exactly reached; otherwise it shows
            // how many kits remain.
            if (currentResourceKitLimitData != null && user.BlackMarket.BoughtResourceItemsCount ==
                currentResourceKitLimitData.MaxKitsBoughtPerDay)
            {
                ShowLeftTimeToUnlockBuing(user);
            }
            else
            {
                ShowResKitBuyingLimit(user);
            }

            GemsEnabled.Set(Features.Unit.GemsEnabled);

            // With gems off, the method returns early and GemRemovalsEnabled keeps its previous
            // value.
            if (!GemsEnabled.Value)
            {
                return;
            }

            var gemsChamber = user.Sector.GetBuildingByType(GemsChamberBuildingType);

            // With no chamber, the slot key is cleared and GemRemovalsEnabled is left as it was.
            if (gemsChamber == null)
            {
                SlotKeyEnabled = false;

                return;
            }

            GemRemovalsEnabled.Set(GemRemovals.Count > 0);
        }

        protected override void Refresh(UserReadContext user)
        {
            LoadData(user);
            SetParameters(user);
        }

        /// <summary>
        /// Runs while normalized refreshes are on. Once the time to the next day reaches zero, it
        /// stops those refreshes and switches the text back to the remaining-kit count.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (GetLeftTimeToUnlockBuying(user) <= TimeSpan.Zero)
            {
                Subscriber.DisableOnNormalized();
                ShowResKitBuyingLimit(user);
            }
            else
            {
                ShowLeftTimeToUnlockBuing(user);
            }
        }

        /// <summary>
        /// A null state is ignored and leaves both the data and the tab unchanged.
        /// </summary>
        public void Set(State state)
        {
            if (state == null)
            {
                return;
            }

            if (state.ForceRefresh)
            {
                // Cleared before MarkAsDirty so that reusing the same State object does not
                // trigger another reload.
                state.ForceRefresh = false;
                MarkAsDirty();
            }

            SetVisibilityGroup(state.TabToOpen);
        }

        /// <summary>
        /// Virtual so that subclasses can map the Types values to tabs differently.
        /// </summary>
        public virtual void SetVisibilityGroup(Types type)
        {
            switch (type)
            {
                case Types.Resource:
                    TabIndex.Set(Convert.ToInt32(Tab.Resource));
                    break;
                case Types.Contruction:
                    TabIndex.Set(Convert.ToInt32(Tab.Contruction));
                    break;
                default:
                    TabIndex.Set(Convert.ToInt32(Tab.MiscItems));
                    break;
            }
        }

        /// <summary>
        /// Text is the caption followed by the remaining kits, which is the maximum minus the
        /// number bought. For example, a maximum of 5 with 2 bought gives the caption then 3. With
        /// no matching tier the text is not changed.
        /// </summary>
        private void ShowResKitBuyingLimit(UserReadContext user)
        {
            var resourcePacksCountText = Localizer.Instance.Localize("forms-blackMarket-items-resKitLimit-buyingLimit");
            var currentResourceKitLimitData = StaticData.Current.ResourcesKitsLimits.FirstOrDefault(
                l => user.Experience.Level <= l.UpperUserLevel);

            if (currentResourceKitLimitData != null)
            {
                var resKitByLimit = currentResourceKitLimitData.MaxKitsBoughtPerDay;
                var boughtResKitstAmt = resKitByLimit - user.BlackMarket.BoughtResourceItemsCount;

                AvailableResourceKitsAmount.Set(string.Format("{0} {1}", resourcePacksCountText, boughtResKitstAmt));
            }
        }

        /// <summary>
        /// Text is the caption followed by the full-format time left until buying unlocks.
        /// </summary>
        private void ShowLeftTimeToUnlockBuing(UserReadContext user)
        {
            var resourcePacksUnlockCountdownCaption =
                Localizer.Instance.Localize("forms-blackMarket-items-resKitLimit-buyingAvailableIn");
            AvailableResourceKitsAmount.Set(string.Format("{0} {1}",
                resourcePacksUnlockCountdownCaption,
                FormatHelper.GetDateTimeString(GetLeftTimeToUnlockBuying(user), DateFormatModes.Full, false, false, false,
                    false)));
        }

        /// <summary>
        /// Measures from the user's normalization time to the start of the next server-clock UTC
        /// day. For example, a normalization time of 22:30 on the current server date gives 1 hour
        /// 30 minutes. A normalization time past that midnight gives a negative span.
        /// </summary>
        private TimeSpan GetLeftTimeToUnlockBuying(UserReadContext user)
        {
            var nextDay = ServerTime.UtcNow.Date.AddDays(1);
            var timeLeft = nextDay - user.Normalization.Time;

            return timeLeft;
        }

        /// <summary>
        /// Toggles the acceleration pane and closes the other three, so no more than one resource
        /// pane is open after any of these handlers runs.
        /// </summary>
        public void OnShowAcc()
        {
            ShowAcc.Set(!ShowAcc.Value);
            ShowMoney.Set(false);
            ShowUranium.Set(false);
            ShowTitanite.Set(false);
        }

        /// <summary>
        /// Toggles the uranium pane and closes the other resource panes.
        /// </summary>
        public void OnShowUranium()
        {
            ShowAcc.Set(false);
            ShowMoney.Set(false);
            ShowUranium.Set(!ShowUranium.Value);
            ShowTitanite.Set(false);
        }

        /// <summary>
        /// Toggles the titanite pane and closes the other resource panes.
        /// </summary>
        public void OnShowTitanite()
        {
            ShowAcc.Set(false);
            ShowMoney.Set(false);
            ShowUranium.Set(false);
            ShowTitanite.Set(!ShowTitanite.Value);
        }

        /// <summary>
        /// Toggles the money pane and closes the other resource panes.
        /// </summary>
        public void OnShowMoney()
        {
            ShowAcc.Set(false);
            ShowMoney.Set(!ShowMoney.Value);
            ShowUranium.Set(false);
            ShowTitanite.Set(false);
        }
    }
}
