/*
 * Base for the unit shop form: it holds one tab per Tab value and remembers which tab to open in
 * the form state. Derived classes supply the unit category tabs, while the queue tab has a default
 * that they may replace. User tab switches are written back into the state, and each Refresh
 * selects that stored tab again.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Tabs;

namespace Assets.ViewModel.Base.Forms.UnitShop
{
	public abstract class UnitShopBaseContext : FormContext<UnitShopBaseContext.State>
	{
		public enum Tab
		{
			Infantry,
			Armoured,
			Artillery,
			Aerospace,
			Queue,
		}

		public class State
		{
			public Tab  TabToOpen;

			/// <summary>
			/// Without an explicit tab the shop opens on Infantry.
			/// </summary>
			public State() : this(Tab.Infantry)
			{
			}

			public State(Tab tabToOpen)
			{
				TabToOpen = tabToOpen;
			}
		}

		public readonly RootTabsContext<Tab> RootTabs;

		protected abstract ITabContext<Tab> CreateUnitShopTabContext(Tab tab);

		protected UnitShopBaseContext()
		{
			// Tab contexts are built in enum declaration order. The abstract factory is called
			// from this base constructor, so it runs before the body of the derived constructor.
			var tabs = (Tab[])System.Enum.GetValues(typeof(Tab));
			var contextes = new ITabContext<Tab>[tabs.Length];
			for (var i = 0; i < tabs.Length;i++)
				contextes[i]=GetTabContext(tabs[i]);
			RootTabs = new RootTabsContext<Tab>(false,contextes);
			RootTabs.DataChangedByUser += OnCategoryChange;
		}

		protected override void Initialize(UserReadContext user)
		{
			CheckEmptyState();
			HelpText.Set("helperWizard-descriptions-unitShopForm");
			TitleText.SetLocalizedValue("forms-unitShop-headerTitle");
		}

		protected override void Refresh(UserReadContext user)
		{
            // Fails early when the app is active but no static data is loaded, rather than opening
            // tabs that have no data.
            if (Model.Base.AppModel.IsActive && StaticData.Current == null)
                throw new System.InvalidOperationException("Cannot init UntiShop without StaticData");
			RootTabs.TrySetData(CurrentState.TabToOpen);
		}

		protected void OnCategoryChange(Tab tab)
		{
			CurrentState.TabToOpen = tab;
		}

		/// <summary>
		/// Returns null only for a value outside the declared Tab members.
		/// </summary>
		protected ITabContext<Tab> GetTabContext(Tab tab)
		{
				switch (tab)
				{
					case Tab.Queue:
						return CreateQueueTab();
					case Tab.Infantry:
					case Tab.Armoured:
					case Tab.Artillery:
					case Tab.Aerospace:
						return CreateUnitShopTabContext(tab);
					default:
						return null;
				}
		}

		protected virtual ITabContext<Tab> CreateQueueTab()
		{
			return new UnitShopQueueTabContext();
		}
	}
}
