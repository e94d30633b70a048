/*
 * Shows an emitter's history in three tabs: resource transfers, antigen transfers and antigen
 * usage. A change of TabIndex marks the context dirty. Refresh then reads the tab from TabIndex,
 * fills Collection from the tower's matching history list and sets the empty flag of that tab.
 * Antigen transfers are wrapped with the tower's id so each row can tell the direction of a
 * transfer.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Towers;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using System;
using System.Collections.Generic;

namespace Assets.ViewModel.Base.Forms.Emitters
{
    public class EmitterHistoryTabContext : RefreshableContext
    {
        public enum Tab
        {
            ResourcesTransfering,
            AntigenTransferinng,
            AntigenUsage
        }

        /// <summary>
        /// Receives the raw history records; EmitterHistoryItemContext implements a Set overload
        /// for each record type.
        /// </summary>
        public readonly Collection<EmitterHistoryItemContext> Collection = new Collection<EmitterHistoryItemContext>();
        public readonly IntProperty                           TabIndex = new IntProperty();
        public readonly StringProperty                        Message = new StringProperty();

        public readonly BoolProperty ResourceTransferHistoryIsEmpty = new BoolProperty();
        public readonly BoolProperty AntigenTransferHistoryIsEmpty = new BoolProperty();
        public readonly BoolProperty AntigenUsageHistoryIsEmpty = new BoolProperty();


        /// <summary>
        /// The tab requested through Set. It is pushed into TabIndex when the context is enabled,
        /// and Refresh overwrites it from TabIndex.
        /// </summary>
        private Tab _currentTab;
        private UserRef<Location> _locRef;

        #region Context

        protected override void Initialize(UserReadContext user)
        {
            // Every tab switch leads to a full refresh.
            TabIndex.OnChange += MarkAsDirty;
        }

        protected override void OnEnabled()
        {
            // Shows the tab that Set requested as soon as the context becomes enabled.
            TabIndex.Set((int)_currentTab);
        }

        #endregion

        public EmitterHistoryTabContext Set(UserRef<Location> locRef, Tab tab = Tab.ResourcesTransfering)
        {
            _currentTab = tab;
            _locRef = locRef;
            return this;
        }

        protected override void Refresh(UserReadContext user)
        {
            // TabIndex is the source of truth here, not the value stored by Set.
            _currentTab = (Tab)TabIndex.Value;

            var loc = _locRef.Get(user);
            // Without tower data the previous list and empty flags stay as they were.
            if (loc == null || loc.GameData == null || loc.GameData.TowerData == null) return;

            var towerData = loc.GameData.TowerData;
            Collection.Set(null);

            switch (_currentTab)
            {
                case Tab.ResourcesTransfering:
                    Collection.Set(towerData.ResourceTransferHistory);	 
                    break;

                case Tab.AntigenTransferinng:
                    // Only this tab needs the location's id, which each row uses for the arrow
                    // direction and the tower name.
                    Collection.Set(GetAntigenItems(towerData.AntigenTransferHistory, loc.Id));
                    break;

                case Tab.AntigenUsage:
                    Collection.Set(towerData.AntigenMutationHistory);
                    break;

                default:
                    // Reached only when TabIndex holds a value outside the three tabs, such as 3.
                    throw new InvalidOperationException("Tab doesn't exists");
            }

            // Only the current tab's flag can be true. For example, an empty AntigenUsage list
            // sets AntigenUsageHistoryIsEmpty to true and the other two flags to false.
            bool isCollectionEmpty = Collection.Count == 0;
            ResourceTransferHistoryIsEmpty.Set(_currentTab == Tab.ResourcesTransfering ? isCollectionEmpty : false);
            AntigenTransferHistoryIsEmpty.Set(_currentTab == Tab.AntigenTransferinng ? isCollectionEmpty : false);
            AntigenUsageHistoryIsEmpty.Set(_currentTab == Tab.AntigenUsage ? isCollectionEmpty : false);
        }

        /// <summary>
        /// Evaluated lazily while Collection enumerates it. A null list yields no items.
        /// </summary>
        private static IEnumerable<EmitterHistoryItemContext.State> GetAntigenItems(IEnumerable<AntigenTransfer> list, long id)
        {
            if (list == null)
                yield break;
            foreach (var antigenTransfer in list)
            {
                var itemState = new EmitterHistoryItemContext.State();
                itemState.AntigenTransfer = antigenTransfer;
                itemState.TowerId = id;
                yield return itemState;
            }
        }
    }
}
