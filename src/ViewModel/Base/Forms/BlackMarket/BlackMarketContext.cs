/*
 * Runs the black-market form, which owns five tab contexts and switches between them through the
 * integer TabIndex property. A State picks the starting tab and can carry nested item or troop tab
 * state, or a set of missing resources. When the form is enabled, OnEnabled turns missing
 * resources into a tab choice and maps the items tab to Items or ProtoCrystals. It then subscribes
 * to TabIndex and calls ChangeTabIndex once. ChangeTabIndex enables the chosen tab, disables the
 * one it replaces, and points the shared discount context at the new tab; that context's Expired
 * event marks this form dirty.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.BlackMarket.Hospital;

namespace Assets.ViewModel.Base.Forms.BlackMarket {
	/// <summary>
	/// Пакет нескольких контекстов
	/// </summary>
	public class BlackMarketContext : FormContext<BlackMarketContext.State> {
		public class State {
			public Tab TabToOpen;
			public Resources MissingResources;

			/// <summary>
			/// Delegates to the items constructor with Resource, so a default State opens Tab.Items
			/// on its resource item tab, with ForceRefresh false.
			/// </summary>
			public State():this(BlackMarketItemsContext.Types.Resource)
			{

			}

			/// <summary>
			/// Field initializers run before every constructor body, so each State starts with
			/// fresh nested states; the last two constructors then replace one of them.
			/// </summary>
			public BlackMarketTroopsContext.State TroopsState = new BlackMarketTroopsContext.State();
			public BlackMarketItemsContext.State ItemsState = new BlackMarketItemsContext.State();

			public State(Tab tabToOpen) {
				TabToOpen = tabToOpen;
			}

			/// <summary>
			/// TabToOpen stays at its default, Tab.Items (the first enum value); OnEnabled later
			/// redirects it according to which resources are missing.
			/// </summary>
			public State(Resources resources) {
				MissingResources = resources;
			}

		    public State(BlackMarketItemsContext.Types tabToOpen, bool forceRefresh = false) {
                TabToOpen = Tab.Items;
				ItemsState = new BlackMarketItemsContext.State
				{
					TabToOpen = tabToOpen,
					ForceRefresh = forceRefresh
				};
			}
			public State(BlackMarketTroopsContext.Tab tabToOpen, bool forceRefresh = false) {
                TabToOpen = Tab.Troops;
				TroopsState = new BlackMarketTroopsContext.State
				{
					TabToOpen = tabToOpen,
					ForceRefresh = forceRefresh
				};
			}
		}

	    /// <summary>
	    /// Values are cast to and from TabIndex integers (Items 0 through Hero 5), so reordering
	    /// them changes what every stored index means.
	    /// </summary>
	    public enum Tab {
		    Items,
		    Troops,
		    Hospital,
		    ProtoCrystals,
		    OwnItems,
			Hero
	    }

		public readonly BlackMarketItemsContext Items;
		public readonly BlackMarketTroopsContext Troops;
		public readonly HospitalTabContext Hospital;
	    public readonly BlackMarketProtoCrystalsContext ProtoCrystals;
	    public readonly BlackMarketOwnItemsContext OwnItems;

		/// <summary>
		/// The tab context that is currently shown; it is null until the first ChangeTabIndex.
		/// </summary>
		protected IContext CurrentTab;
		protected Tab LastTab;
		public BlackMarketContext():this(null,null,null,null,null) { }

		public readonly IntProperty TabIndex = new IntProperty();
		public readonly IntProperty OwnItemsCount = new IntProperty();

		public readonly BlackMarketDiscountContext DiscountContext = new BlackMarketDiscountContext();

		/// <summary>
		/// Any argument may be null, and each missing tab context is created fresh, so the readonly
		/// tab fields are never null.
		/// </summary>
		public BlackMarketContext(BlackMarketItemsContext items, HospitalTabContext hospitalTroops, BlackMarketProtoCrystalsContext crystals, BlackMarketOwnItemsContext ownItems, BlackMarketTroopsContext troops) {
			Items = items ?? new BlackMarketItemsContext();
			Troops = troops ?? new BlackMarketTroopsContext();
			Hospital = hospitalTroops ?? new HospitalTabContext();
		    ProtoCrystals = crystals ?? new BlackMarketProtoCrystalsContext();
		    OwnItems = ownItems ?? new BlackMarketOwnItemsContext();
		}

	    public HeaderResourcesContext ResourceContext { get; set; }

        protected override void Initialize(UserReadContext user) {
            CheckEmptyState();
            TitleText.SetLocalizedValue("forms-blackMarket-header");
        }

        protected override void Subscribe(UserReadContext user) {
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }

        protected override void OnEnabled() {
            var missedTypes = new List<int>();
            // Example: Money 100, Titanite 0, Uranium 50 gives the list [Money, Uranium], and
            // MissingRes then chooses the tab from it.
            if (CurrentState.MissingResources != null)
            {
                if (CurrentState.MissingResources.Money > 0)
                    missedTypes.Add((int)Model.Base.Gameplay.Common.ResourceTypeId.Money);
                if (CurrentState.MissingResources.Titanite > 0)
                    missedTypes.Add((int)Model.Base.Gameplay.Common.ResourceTypeId.Titanite);
                if (CurrentState.MissingResources.Uranium > 0)
                    missedTypes.Add((int)Model.Base.Gameplay.Common.ResourceTypeId.Uranium);
                MissingRes(missedTypes);
            }
            //setting state            
            if (CurrentState.TabToOpen == Tab.Items)
                GetItemsTab();
		    // These Set calls happen before TabIndexOnChange is subscribed, so they do not switch
		    // tabs; the explicit ChangeTabIndex call switches once.
		    TabIndex.Set((int)CurrentState.TabToOpen);

			// Unsubscribed in OnDisabled, so repeated enable cycles never stack handlers.
			DiscountContext.Expired += MarkAsDirty;
            TabIndex.OnChange += TabIndexOnChange;
            ChangeTabIndex();                                    
        }        

        protected override void OnDisabled() {
			DiscountContext.Expired -= MarkAsDirty;

            TabIndex.OnChange -= TabIndexOnChange;
        }

        protected void MissingRes(List<int> resTypes)
        {            
            // With an empty list nothing changes, and MissingResources is not cleared either.
            if (resTypes.Count == 0)
                return;
            bool hasResItem;
            using (var user = AppModel.ReadUser())
                hasResItem = HasResourceItems(user.BlackMarket.BoughtItems, resTypes);
            // If the user already owns an item that yields one of the missing resources, the form
            // opens OwnItems; otherwise it opens the Resource tab of the items list.
            if (hasResItem)
            {
                CurrentState.TabToOpen = Tab.OwnItems;
            }
            else
            {
                CurrentState.ItemsState.TabToOpen = BlackMarketItemsContext.Types.Resource;
                // When all three resources are missing, the Show flags are left as they were.
                // Otherwise only the missing ones are shown; for example, [Money, Uranium] shows
                // Money and Uranium and hides Titanite.
                if (resTypes.Count != 3)
                {
                    Items.ShowMoney.Set(resTypes.Contains((int)Model.Base.Gameplay.Common.ResourceTypeId.Money));
                    Items.ShowTitanite.Set(resTypes.Contains((int)Model.Base.Gameplay.Common.ResourceTypeId.Titanite));
                    Items.ShowUranium.Set(resTypes.Contains((int)Model.Base.Gameplay.Common.ResourceTypeId.Uranium));
                }
            }
            // Cleared so that enabling the form again with the same State does not redo this
            // redirect.
            CurrentState.MissingResources = null;
            TabIndex.Set((int)CurrentState.TabToOpen);
        }

		protected virtual void GetItemsTab() {
            switch (CurrentState.ItemsState.TabToOpen) {
                case BlackMarketItemsContext.Types.ProtoCrystals:
                    CurrentState.TabToOpen = Tab.ProtoCrystals;
                    break;
                default:
                    CurrentState.TabToOpen = Tab.Items;
                    break;
            }
            TabIndex.Set((int)CurrentState.TabToOpen);
        }

		protected virtual void ChangeTabIndex() {
            // Reads TabIndex rather than the State, so the same path serves user tab switches
            // through OnChange and the initial call from OnEnabled.
            var tab = (Tab)TabIndex.Value;
            var lastTab = CurrentTab;
            LastTab = tab;

		    // Written back so that the State always names the tab actually being shown.
		    CurrentState.TabToOpen = LastTab;

            // ResourceContext is optional; when it is set, its extended mode is on only for the
            // ProtoCrystals tab.
            if (ResourceContext != null)
                ResourceContext.IsExtended.Set(tab == Tab.ProtoCrystals);

            switch (tab) {
                // Hero shares the Items context and its item state.
                case Tab.Hero:
                case Tab.Items:

                    CurrentTab = Items;
                    Items.Set(CurrentState.ItemsState);
                    break;
                case Tab.Troops:
                    
                    Troops.Set(CurrentState.TroopsState);
                    
                    CurrentTab = Troops;
                    break;
                case Tab.Hospital:
                    Hospital.Set(false);

                    CurrentTab = Hospital;
                    break;
                // ProtoCrystals and OwnItems are enabled without a Set call, so they keep whatever
                // state they had before.
                case Tab.ProtoCrystals:
                    CurrentTab = ProtoCrystals;
                    break;
                case Tab.OwnItems:
                    CurrentTab = OwnItems;
                    break;
                // An unknown index throws after LastTab and CurrentState.TabToOpen already hold
                // it, while CurrentTab stays unchanged.
                default:
                    throw new InvalidOperationException("Tab doesn't exists");
            }

		    // The previous tab is disabled only when it differs from the new one, so Hero and
		    // Items switching between each other keep the shared Items context enabled. This
		    // happens after the new tab is configured but before it is enabled.
		    if (lastTab != null && lastTab != CurrentTab) 
                lastTab.Disable();

			// SetTargetForDiscount clears HasDiscount and marks the discount context dirty, so the
			// banner is recomputed for the new tab.
			DiscountContext.SetTargetForDiscount(tab);
			
		    CurrentTab.Enable();
            
		}

        protected override void Refresh(UserReadContext user) {
            // While the app model is active, static data must already be loaded, or this refresh
            // fails right here.
            if (AppModel.IsActive && StaticData.Current == null)
                throw new InvalidOperationException("Cannot init BlackMarket without StaticData");

            var tabIndex = (Tab)TabIndex.Value;
            // Only tabs other than Hospital report the open-black-market quest completion.
            if (tabIndex != Tab.Hospital)
                QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenBlackMarket, 0);
            
			OwnItemsCount.Set(user.BlackMarket.GetAllItemsCount());
        }

		/// <summary>
		/// Re-enables the remembered tab along with the base children, so enabling the form again
		/// restores the last shown tab.
		/// </summary>
		protected override void EnableChildren() {
			if (CurrentTab != null) {
				CurrentTab.Enable();
            }
            base.EnableChildren();
        }

        protected override void DisableChildren() {
			if (CurrentTab != null) {
				CurrentTab.Disable();
            }
            base.DisableChildren();
        }

        #region Handlers

        private void TabIndexOnChange() {
            ChangeTabIndex();
        }
        #endregion

        /// <summary>
        /// Returns true at the first owned item whose static type has resource data of a requested
        /// type. Items with no static entry or no resource data are skipped, and an empty item list
        /// gives false.
        /// </summary>
        private static bool HasResourceItems(IEnumerable<Model.Base.Gameplay.Shop.BlackMarket.Data.UserBlackMarketItem> items, ICollection<int> resTypes)
        {
            foreach (var userItem in items)
            {
                var item = StaticData.Current.BlackMarketData.GetType((int)userItem.TypeId);
                if (item == null || item.ResourcesData == null)
                    continue;
                if (resTypes.Contains((int)item.ResourcesData.Resources.ToResourcesType()))
                    return true;
            }
            return false;
        }
	}
}
