/*
 * Drives the construction-availability popup for the Nords view model, adding an additional-worker
 * mode on top of the base popup. Refresh computes three pieces of state (whether any worker is
 * time-limited, whether additional-worker mode applies, and how many workers are disabled) before
 * calling base.Refresh. The title, recommendation and buy-worker overrides then read that state.
 * In additional-worker mode the worker list is filled from free or time-limited workers, with
 * icons and levels taken from black-market worker items. Buying a worker while some are disabled
 * opens the building shop on a free standard slot instead of the base purchase.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Shop.BlackMarket;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Nords.Popups
{
    internal class NordsConstructionAvailabilityContext : ConstructionAvailabilityContext
    {
        /// <summary>
        /// True only when black-market additional workers exist, not all workers are available, and
        /// the target is not a technology; set in Refresh and read by the title and recommendation
        /// overrides.
        /// </summary>
        private bool _isAdditioonalWorker;
        /// <summary>
        /// Count of workers in the Disabled state at the last Refresh; a non-zero value reroutes
        /// OnBuyWorker to the building shop.
        /// </summary>
        private int _disabledCount;

        public readonly StringProperty Description = new StringProperty();

        public readonly BoolProperty HaveAdditionalWorker = new BoolProperty();

        public readonly ContextList<ConstructionWorkerItemContext> Items = new ContextList<ConstructionWorkerItemContext>();  

        protected override void Refresh(UserReadContext user)
        {
            // The list is emptied on every refresh and refilled only in additional-worker mode, so
            // in other modes it stays empty.
            Items.Clear();

            bool isTechnology = CurrentState.CurrentSceneObjectRef.Get(user).IsTechnology;   

            // A worker with a non-null Until is treated as a time-limited worker.
            HaveAdditionalWorker.Set(user.Workers.Workers.Any(worker => worker.Until != null));
            _isAdditioonalWorker = StaticData.Current.BlackMarketData.AdditionalWorkersIds.Count > 0 && user.Workers.AvailableCount != user.Workers.MaxCount && isTechnology==false;
            _disabledCount = user.Workers.Workers.Count(worker => worker.State == WorkerState.Disabled);
            // The fields above are computed before base.Refresh(user) runs; the overrides below
            // read them.
            base.Refresh(user);

            // Technologies never show a worker price or worker items, whatever the other state.
            if (isTechnology)
            {
                WorkerPrice.Set(string.Empty);
                return;
            }       
           

            if (_isAdditioonalWorker)
            {
                Items.Set(GetItems(user));     
            }

            // The price is shown only when no worker is disabled and at least one is time-limited;
            // for example one disabled worker gives an empty price even when a time-limited worker
            // exists. The next price comes from the current construction worker count, and a null
            // item also gives an empty price.
            if ((_disabledCount == 0) && HaveAdditionalWorker.Value)
            {
                var blackMarketItem = StaticData.Current.ConstructionData.GetWorkerNextPrice(user.ConstructionData.ConstructionWorkersCount);
                WorkerPrice.Set(blackMarketItem != null ? blackMarketItem.GoldMoney.ToString() : string.Empty);    
            }
            else
            {
                WorkerPrice.Set(string.Empty);
            }            
        }

        /// <summary>
        /// Yields one item per worker that is free or has an Until value, in the users' worker
        /// order; workers in other states are skipped.
        /// </summary>
        private IEnumerable<ConstructionWorkerItemContext.State> GetItems(UserReadContext user)
        {
            foreach (var worker in user.Workers.Workers)
            {
                if (worker.State == WorkerState.Free || (worker.Until is long))
                {
                    var workerItem = new ConstructionWorkerItemContext.State();
                   
                    workerItem.Worker = worker;

                    var blackMarketItems = new List<int>(worker.RepositoryWorker.WorkerInfo.BlackMarketItemIdsRef);
                    // Visuals and levels come only from the first black-market item id; if it is
                    // missing or not a worker item those fields keep their defaults and only the
                    // name is filled.
                    if (blackMarketItems != null && blackMarketItems.Count > 0)
                    {
                        var blackMarketItem = StaticData.Current.BlackMarketData[blackMarketItems[0]] as BlackMarketWorkerItem;
                        if (blackMarketItem != null)
                        {
                            workerItem.BackGroundId = blackMarketItem.WorkerData.Id;
                            workerItem.IconGroundId = blackMarketItem.WorkerData.Id;
                            workerItem.IconPath = blackMarketItem.WorkerData.Icon;
                            workerItem.MaxLevelForCurrentAccountLevel = blackMarketItem.MaxLevelForCurrentAccountLevel;
                            workerItem.Level = blackMarketItem.Level;
                        }
                    }
                    workerItem.WorkerName = worker.RepositoryWorker.WorkerInfo.NameLocalized;
                    yield return workerItem;
                }
            }
        }

        protected override WorkerInfo GetWorkerInfo(UserReadContext user)
        {
            // Picks the first free worker, or else the first time-limited worker that is not busy
            // in the same pass; returns null when none match.
            return user.Workers.Workers.FirstOrDefault(worker => worker.State == WorkerState.Free || (worker.Until is long && worker.State != WorkerState.Busy));
        }

        protected override void SetRecommendationText(Model.Base.Gameplay.Common.SceneObjects.SceneObject so, bool hasDisabledWorker)
        {
            // Additional-worker mode replaces the base recommendation entirely.
            if (_isAdditioonalWorker)
            {
                Reccomendation.SetLocalizedValue("constructionWorkerPopup-recomendationText-additionalWorker");
                return;
            }
            
            base.SetRecommendationText(so, hasDisabledWorker);
        }

        protected override void SetTitleText(Model.Base.Gameplay.Common.SceneObjects.SceneObject so)
        {
            bool workerBuyinAvailable = WorkerBuyingAvailable;
            
            if (_isAdditioonalWorker)
            {
                Title.SetLocalizedValue("constructionWorkerPopup-title-additionalWorker");
            }
            else
            {
                // Without additional-worker mode the title depends on whether buying a worker is
                // available.
                Title.SetLocalizedValue(workerBuyinAvailable ? "popups-constructionAvailabilityPopup-title" : "popups-constructionAvailabilityPopup-technologyTitle");
            }
          
            string time =  string.Empty;

            // A built building counts as an upgrade unless it is level 1 with no local storage;
            // for example a built level-1 building with null LocalStorage gets the construction
            // text, and a level-2 one gets the upgrade text. Technologies use level 0 for
            // construction, and other objects get an empty description.
            if (so.IsBuilding)
            {
                time = (so.IsBuilt && (so.Level != 1 || so.BuildingInfo.LocalStorage != null)) ? "popups-buildingConstruction-ObjectsOfSameGroupInProgress-buildingUpgrade" : "popups-buildingConstruction-ObjectsOfSameGroupInProgress-buildingConstruction";
            }
            else if (so.IsTechnology)
            {
                time = so.Level != 0 ? "popups-buildingConstruction-ObjectsOfSameGroupInProgress-technologyUpgrade" : "popups-buildingConstruction-ObjectsOfSameGroupInProgress-technologyConstruction";
            }
            Name.Set(so.Type.Name);
            Description.SetLocalizedValue(time);
        }

        public override void OnBuyWorker()
        {
            if (_disabledCount > 0)
            {
                using (var user = AppModel.ReadUser())
                {
                    // Takes the first standard slot with no building on it; if every standard slot
                    // is occupied nothing happens and the popup stays open.
                    var freeSlot = StaticData.Current.SlotData.Slots.FirstOrDefault(s => user.Sector.GetBuildingOnSlot(s.Id) == null && s.KindId == Model.Base.Gameplay.Common.SceneObjectTypes.Info.SlotKindId.Standard);
                    if (freeSlot != null)
                    {
                        ClosePopup();
                        AppViewModel.Forms.Open(Base.FormType.BuildingShopForm, new Base.Forms.BuildingShop.BuildingShopContext.State { SlotId = freeSlot.Id, TabToOpen = Base.Forms.BuildingShop.BuildingShopContext.Tabs.Workers });
                    }
                }
            }
            else
            {
                base.OnBuyWorker();
            }
        }
    }
}
