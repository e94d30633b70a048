/*
 * Builds the black market form as one tab per FormTab value and keeps the chosen category in the
 * form's State. The constructor asks the abstract Create…Tab factories, which subclasses supply,
 * for each tab and wraps them in a RootTabsContext<Categories>. When the user picks a category,
 * OnCategoryChange records it in CategotyIndex and in CurrentState.CategoryToOpen. Each Refresh
 * pushes that stored category back into the tabs, so the form reopens where it was left or where
 * the caller asked. Refresh also reports the OpenBlackMarket quest completion.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Popups;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
    public abstract class BlackMarketBaseContext : FormContext<BlackMarketBaseContext.State>
    {
        /// <summary>
        /// Members use implicit values 0 to 5, and the constructor builds tabs in numeric order, so
        /// reordering members reorders the tabs.
        /// </summary>
        public enum FormTab
        {
            Items,
            Troops,
            Hospital,
            ProtoCrystals,
            Resources,
            Hero,
        }
        
        public class State
        {
            /// <summary>
            /// AttackingTroops is used when the form opens without a requested category;
            /// OnCategoryChange overwrites it, so a later Refresh restores the user's last choice.
            /// </summary>
            public Categories CategoryToOpen = Categories.AttackingTroops;

            public State()
            {
            }
            
            public State(Categories categoriesToOpen)
            {
                CategoryToOpen = categoriesToOpen;
            }
        }
        
        public readonly RootTabsContext<Categories> RootTabs;
        public readonly IntProperty CategotyIndex = new IntProperty();

        protected BlackMarketBaseContext()
        {
            CheckEmptyState();

            // Enum.GetValues returns members sorted by value, so tabContexts[0] comes from Items
            // and tabContexts[5] from Hero.
            var tabs = (FormTab[]) Enum.GetValues(typeof(FormTab));
            
            var tabContexts = new ITabContext<Categories>[tabs.Length];
            
            for (var i = 0; i < tabs.Length; i++)
                tabContexts[i] = GetTabContext(tabs[i]);

            RootTabs = new RootTabsContext<Categories>(false, tabContexts);
            // User-made selections go through OnCategoryChange, which records the category;
            // OnTabChanged is forwarded to the overridable OnTabIndexChange hook.
            RootTabs.DataChangedByUser += OnCategoryChange;
            RootTabs.OnTabChanged += OnTabIndexChange;
        }
        
        protected override void Initialize(UserReadContext user)
        {
            HelpText.Set("controls-wizardPopup-blackMarketInfo");
        }

        protected virtual void OnTabIndexChange()
        {
        }

        private void OnCategoryChange(Categories category)
        {
            CategotyIndex.Set((int) category);
            CurrentState.CategoryToOpen = category;
        }
        
        protected override void Refresh(UserReadContext user)
        {
            CheckEmptyState();

            // Fails fast when the app model is active but static data has not loaded yet.
            if (AppModel.IsActive && StaticData.Current == null)
                throw new InvalidOperationException("Cannot init BlackMarket without StaticData");
            
            // Opening directly on the Hospital category does not count toward the OpenBlackMarket
            // quest completion.
            if(CurrentState.CategoryToOpen != Categories.Hospital)
                QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenBlackMarket);
            
            // Reapplies the stored category to the tabs, so the last chosen or requested category
            // is shown after every refresh.
            RootTabs.TrySetData(CurrentState.CategoryToOpen);
        }
        
        protected abstract ITabContext<Categories> CreateItemsTab();
        protected abstract ITabContext<Categories> CreateTroopslTab();
        protected abstract ITabContext<Categories> CreateHospitalTab();
        protected abstract ITabContext<Categories> CreateProtoCrystalsTab();
        protected abstract ITabContext<Categories> CreateResourcesTab();
        protected abstract ITabContext<Categories> CreateHeroTab();
        
        /// <summary>
        /// Maps each FormTab to the matching subclass factory; any value outside the switch yields
        /// null.
        /// </summary>
        protected ITabContext<Categories> GetTabContext(FormTab category)
        {
            switch (category)
            {
                case FormTab.Hero:
                    return CreateHeroTab();
                case FormTab.Items:
                    return CreateItemsTab();
                case FormTab.Troops:
                    return CreateTroopslTab();
                case FormTab.Hospital:
                    return CreateHospitalTab();
                case FormTab.Resources:
                    return CreateResourcesTab();
                case FormTab.ProtoCrystals:
                    return CreateProtoCrystalsTab();
                default:
                    return null;
            }
        }
    }
}
