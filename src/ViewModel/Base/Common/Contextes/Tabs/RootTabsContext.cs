/*
 * Tab root that turns a TabsContext selection into one data value. Setting data from outside asks
 * each tab in turn to accept it and selects the first tab that does. A user tab switch takes the
 * newly selected tab's data and raises DataChangedByUser when it differs from the current value.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Base.Common.Events;

namespace Assets.ViewModel.Base.Common.Contextes.Tabs
{
    public class RootTabsContext<TData> : RefreshableContext, ITabContext<TData>
        where TData : IConvertible
    {
        public readonly TabsContext Tabs;

        #region Events

        public event Action<TData> DataChangedByUser;

        /// <summary>
        /// Forwards handlers straight to the inner TabsContext event, so they fire on user tab
        /// changes, not when data is set from outside.
        /// </summary>
        public event Action OnTabChanged
        {
            add { Tabs.OnTabIndexChangeByUser += value; }
            remove { Tabs.OnTabIndexChangeByUser -= value; }
        }

        #endregion

        public TData Data { get; private set; }

        /// <summary>
        /// With showFirstTab the first tab is shown from the start; otherwise no tab is shown until
        /// data picks one.
        /// </summary>
        public RootTabsContext(bool showFirstTab, params ITabContext<TData>[] tabs)
        {
            Tabs = new TabsContext(tabs);
            Tabs.OnTabIndexChangeByUser += OnTabIndexChangeByUser;
            if (showFirstTab && tabs.Length > 0)
                Tabs.Index = 0;
        }
        
        public RootTabsContext<TData> SetCallback(IContext targetCx, Action onEnabled)
        {
            Tabs.SetCallback(targetCx, onEnabled);
            return this;
        }

        protected virtual void OnTabIndexChangeByUser()
        {
            // The tab is cast to ITabContext<TData>, so every tab must implement it for TData.
            var tabCx = (ITabContext<TData>)Tabs[Tabs.Index];
            if (tabCx == null) return;

            // The tab is first handed its own current data, and that value then becomes the root's
            // data.
            tabCx.TrySetData(tabCx.Data);
            TryChangeData(tabCx.Data);
        }

        public virtual bool TrySetData(TData data)
        {
            // The first tab whose TrySetData returns true wins. Data is read back from the tab
            // afterwards, so it is the tab's value, not necessarily the argument.
            for (var i = 0; i < Tabs.Count; i++)
            {
                var tabCx = (ITabContext<TData>)Tabs[i];
                if (tabCx == null) continue;

                if (!tabCx.TrySetData(data)) continue;

                Data = tabCx.Data;
                Tabs.Index = i;
                return true;
            }

            return false;
        }

        private void TryChangeData(TData data)
        {
            var current = Data;
            if (current.Equals(data)) return;

            Data = data;
            if (DataChangedByUser != null) DataChangedByUser(data);
        }
    }
}
