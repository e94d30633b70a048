/*
 * Hosts the owned-items form. The constructor asks the subclass for one tab per FormTab value, in
 * enum order, and wraps them in RootTabs. A category the user picks is stored in the form state,
 * and each Refresh tries to show that category again. If that fails, Refresh falls back to the
 * first existing tab's category, then to ActiveItems.
 */
namespace Assets.ViewModel.Base.Forms.MyItems
{
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Tabs;
    using Assets.ViewModel.Base.Forms.BlackMarket;
    using Assets.Model.Base.Gameplay;
    using System;

    public abstract class MyItemsBaseContext : FormContext<MyItemsBaseContext.State>
    {
        public readonly RootTabsContext<Categories> RootTabs;

        /// <summary>
        /// The Create* overrides are called from here, before the subclass constructor body runs,
        /// so they must not rely on state that body sets.
        /// </summary>
        protected MyItemsBaseContext()
        {
            FormTab[] objArray = (FormTab[]) Enum.GetValues(typeof(FormTab));
            ITabContext<Categories>[] tabs = new ITabContext<Categories>[objArray.Length];
            for (int i = 0; i < objArray.Length; i++)
            {
                tabs[i] = this.GetTabContext(objArray[i]);
            }
            this.RootTabs = new RootTabsContext<Categories>(true, tabs);
            this.RootTabs.DataChangedByUser += new Action<Categories>(this.OnCategoryChange);
        }

        protected abstract ITabContext<Categories> CreateActiveTab();
        protected abstract ITabContext<Categories> CreateMiscTab();
        protected abstract ITabContext<Categories> CreateResourcesTab();
        protected abstract ITabContext<Categories> CreateSectorTab();
        protected abstract ITabContext<Categories> CreateUnitsTab();
        /// <summary>
        /// Walks the tabs in FormTab order and returns the Data of the first non-null one, so a
        /// factory that returned null leaves a slot that is skipped. ActiveItems is returned only
        /// when every slot is null.
        /// </summary>
        private Categories GetDefaultCategory()
        {
            int length = Enum.GetValues(typeof(FormTab)).Length;
            for (int i = 0; i < length; i++)
            {
                ITabContext<Categories> context = this.RootTabs.Tabs[i] as ITabContext<Categories>;
                if (context != null)
                {
                    return context.Data;
                }
            }
            return Categories.ActiveItems;
        }

        protected ITabContext<Categories> GetTabContext(FormTab category)
        {
            FormTab tab = category;
            switch (tab)
            {
                case FormTab.Active:
                    return this.CreateActiveTab();

                case FormTab.Units:
                    return this.CreateUnitsTab();

                case FormTab.Sector:
                    return this.CreateSectorTab();

                case FormTab.Misc:
                    return this.CreateMiscTab();

                case FormTab.Resources:
                    return this.CreateResourcesTab();

                // Any value outside the five cases yields a null tab, which GetDefaultCategory
                // skips.
                default:
                    return null;
            }
        }

        private void OnCategoryChange(Categories category)
        {
            base.CurrentState.Category = category;
        }

        protected override void Refresh(UserReadContext user)
        {
            this.CheckEmptyState();
            // If the stored category can't be set, the default category is tried instead.
            if (!this.RootTabs.TrySetData(base.CurrentState.Category))
            {
                this.RootTabs.TrySetData(this.GetDefaultCategory());
            }
        }

        public class State
        {
            public Categories Category;

            public State() : this(Categories.ActiveItems)
            {
            }

            public State(Categories category)
            {
                this.Category = category;
            }
        }

        /// <summary>
        /// Declaration order fixes the tab positions, because Enum.GetValues returns values sorted
        /// by value. Reordering moves the tabs and can change the default category.
        /// </summary>
        protected enum FormTab
        {
            Active,
            Units,
            Sector,
            Resources,
            Misc
        }
    }
}
