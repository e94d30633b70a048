/*
 * Drives one action-panel slot for a construction worker picked by index, turning the user's
 * worker, building and black-market data into bindable properties and routing clicks to shop,
 * boost or purchase flows. Set stores the index and marks the context dirty. Refresh then sorts
 * the worker into a state, picks an action type and calls RefreshOnNormalized, which is also wired
 * to normalization updates and keeps timers, progress and a possible free boost current. The click
 * handlers read _currentState and _actionType, so a click acts on whatever the last refresh
 * decided. An index out of range falls back to fixed sample values.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Forms.BuildingShop;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.ActionPanel.Items
{
    /// <summary>
    /// Implements ISettableContext&lt;int&gt; so the owner can assign the worker index through Set.
    /// </summary>
    public class ActionPanelBuildItemContext : RefreshableContext, ISettableContext<int>
    {
        /// <summary>
        /// These values reach the view as integers through ActionType, so reordering them changes
        /// what the view receives.
        /// </summary>
        private enum ActionTypes { BoostWithCrystals, FreeBoost, BuyWorker, BoostWithItems }

        /// <summary>
        /// Also published to the view as an integer through State.
        /// </summary>
        public enum States { IsBusy, Ready, ReadyForBuy, Disabled }

        /// <summary>
        /// Set only in Refresh; OnActionButtonClick, OnImageClick and OnAdditionalWorkerClick all
        /// switch on it.
        /// </summary>
        private States _currentState;

        private ActionTypes _actionType;

        /// <summary>
        /// Filled only in the ReadyForBuy branch when static data lists an additional-worker id;
        /// BuyWorker passes it on as is.
        /// </summary>
        private int _blackMarketItemTypeId;

        private Resources _workerPrice;
        private Resources _itemPrice;

        private string _name;

        public readonly IntProperty State = new IntProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly BoolProperty HasAction = new BoolProperty();
        public readonly IntProperty BuildingTypeId = new IntProperty();
        public readonly IntProperty BuildingLevel = new IntProperty();
        public readonly FloatProperty BuildingProgress = new FloatProperty();
        public readonly StringProperty TimeLeft = new StringProperty();
        public readonly IntProperty ActionType = new IntProperty();
        public readonly StringProperty ActionText = new StringProperty();
        public readonly IntProperty BoostCost = new IntProperty();
        public readonly StringProperty WorkerPrice = new StringProperty();
        public readonly StringProperty AdditionalWorkerPrice = new StringProperty();
        public readonly BoolProperty IsAdditionalWorker = new BoolProperty();
        public readonly BoolProperty HaveAdditionalWorker = new BoolProperty();
        public readonly BoolProperty ShowAdditionalWorker = new BoolProperty();
        public readonly IntProperty WorkerIndex = new IntProperty();
        public readonly StringProperty AdditionalWorkerLeftTime = new StringProperty();

        /// <summary>
        /// Writes sample values for a subset of properties only; the rest keep whatever they held
        /// before.
        /// </summary>
        protected override void RefreshFake()
        {
            State.Set((int)States.ReadyForBuy);
            Name.Set("Worker 1");
            HasAction.Set(true);
            ActionType.Set((int)ActionTypes.BuyWorker);
            BuildingTypeId.Set(100);
            BuildingProgress.Set(0.7f);
            TimeLeft.Set("12м. 33с.");
            WorkerPrice.Set("1300");
            ActionText.Set("Купить");
        }

        /// <summary>
        /// Marks the context dirty only when the index really changes, so assigning the same index
        /// again does not trigger a refresh.
        /// </summary>
        public void Set(int workerIndex)
        {
            if (WorkerIndex.Value != workerIndex)
            {
                WorkerIndex.Set(workerIndex);
                MarkAsDirty();
            }
        }

        /// <summary>
        /// Listens for worker changes, black-market item changes and normalization updates.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Workers.OnChanged);
            Subscriber.EnableOnNormalized();
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // Uses the same bounds check as Refresh; an index out of range leaves every property
            // untouched here.
            if (WorkerIndex.Value >= 0 && WorkerIndex.Value < user.Workers.Workers.Length)
            {
                var workerInfo = user.Workers.Workers[WorkerIndex.Value];
                var buildingObject = workerInfo.BuildingObject;

                // A countdown is shown only for a worker with an Until time that is not busy.
                // Example: Until is 10:30 and normalization time is 10:00, so 30 minutes is
                // formatted and wrapped in parentheses.
                if (workerInfo.Until != null && _currentState != States.IsBusy)
                {
                    var leftTime = workerInfo.Until.Value - user.Normalization.Time;
                    AdditionalWorkerLeftTime.Set(String.Format("({0})", FormatHelper.GetDateTimeString(leftTime)));
                }
                else
                {
                    AdditionalWorkerLeftTime.Set(String.Empty);
                }

                if (buildingObject != null)
                {
                    // While construction is only starting, a fixed localized text replaces the
                    // timer and progress stays at zero.
                    if (buildingObject.ConstructionInfo.IsStartingProgress)
                    {
                        TimeLeft.SetLocalizedValue("forms-buildingInfo-upgradeControl-buildingWasStarted");
                        BuildingProgress.Set(0);
                    }
                    else
                    {
                        var leftTime = buildingObject.ConstructionInfo.LeftTime;
                        // Only more than one second counts, so 0.8 s left shows an empty string
                        // instead of a zero timer.
                        var showTime = leftTime != null && leftTime.Value.TotalSeconds > 1;
                        TimeLeft.Set(showTime ? FormatHelper.GetDateTimeString(leftTime.Value, DateFormatModes.Short, true) : String.Empty);

                        var progress = buildingObject.ConstructionInfo.Progress;
                        // Progress is divided by 100, so a progress of 70 becomes 0.7f; a null
                        // progress shows 0.
                        BuildingProgress.Set(progress == null ? 0 : progress.Value / 100f);

                        // A zero gold price switches the action to FreeBoost. Refresh calls this
                        // method after UpdateBoostButton, so the free boost overrides the item or
                        // crystal choice. A nonzero price leaves the current action type as it is.
                        var prices = user.Shop.GetInstantObjectBoostPrice(buildingObject);
                        if (prices != null)
                        {
                            BoostCost.Set((int)prices.GoldMoney);
                            if (BoostCost.Value == 0)
                            {
                                ActionType.Set((int)(_actionType = ActionTypes.FreeBoost));
                                ActionText.SetLocalizedValue("controls-actionPanel-build-freeBoostAction");
                            }
                        }
                    }
                }
                else
                {
                    // Without a building, the timer and progress are cleared.
                    TimeLeft.Set(string.Empty);
                    BuildingProgress.Set(0);
                }
            }
        }

        protected override void Refresh(UserReadContext user)
        {
            if (WorkerIndex.Value >= 0 && WorkerIndex.Value < user.Workers.Workers.Length)
            {
                var workerInfo = user.Workers.Workers[WorkerIndex.Value];

                // A worker with an Until time is treated as an additional, time-limited worker.
                IsAdditionalWorker.Set(workerInfo.Until != null);

                var buildingObject = workerInfo.BuildingObject;
                if (buildingObject != null)
                {
                    BuildingTypeId.Set(buildingObject.Type.Id);
                    BuildingLevel.Set(BuildingFormatHelper.GetBuildingPreviewLevel(buildingObject));
                    _name = buildingObject.Type.Name;
                }
                else
                {
                    // The displayed number is one-based: index 0 is passed to the localizer as 1.
                    _name = Localizer.Instance.Localize("forms-buildingShop-workers_workerName", WorkerIndex.Value + 1);
                }

                Name.Set(_name);

                switch (workerInfo.State)
                {
                    case WorkerState.Busy:
                        _currentState = States.IsBusy;
                        UpdateBoostButton(user);
                        break;

                    case WorkerState.Ready:
                        _currentState = States.Ready;
                        HasAction.Set(false);
                        break;

                    case WorkerState.Disabled:
                        // A disabled worker becomes purchasable only when the previous slot is not
                        // disabled, so only the first disabled slot offers a purchase. Example:
                        // with workers [Ready, Disabled, Disabled], index 1 is ReadyForBuy and
                        // index 2 is Disabled; a disabled index 0 always ends up Disabled.
                        if (WorkerIndex.Value > 0)
                        {
                            var checkedWorkerInfo = user.Workers.Workers[WorkerIndex.Value - 1];
                            if (checkedWorkerInfo.State != WorkerState.Disabled)
                            {
                                _currentState = States.ReadyForBuy;
                                State.Set((int)_currentState);
                                _workerPrice = workerInfo.Price;
                                // A null price is shown as 0.
                                WorkerPrice.Set((int)(_workerPrice == null ? 0 : _workerPrice.GoldMoney));
                                UpdateBuyWorkerButton();

                                // The additional-worker offer appears only if static data lists at
                                // least one id, and only the first id is used.
                                ShowAdditionalWorker.Set(StaticData.Current.BlackMarketData.AdditionalWorkersIds.Count > 0);
                                if (ShowAdditionalWorker)
                                {
                                    _blackMarketItemTypeId = StaticData.Current.BlackMarketData.AdditionalWorkersIds[0];
                                    var blackMarketType = StaticData.Current.BlackMarketData.GetType(_blackMarketItemTypeId);
                                    // Tells the view whether the user already owns that
                                    // black-market item.
                                    HaveAdditionalWorker.Set(user.BlackMarket.HasItems(blackMarketType));

                                    _itemPrice = user.Shop.GetBlackMarketItemPrice(blackMarketType);
                                    AdditionalWorkerPrice.Set((int)(_itemPrice == null ? 0 : _itemPrice.GoldMoney));
                                }

                                // Returning here skips the ShowAdditionalWorker reset and
                                // RefreshOnNormalized; State was already published above.
                                return;
                            }
                        }

                        _currentState = States.Disabled;
                        HasAction.Set(false);
                        break;
                }

                // Every other state hides the additional-worker offer. RefreshOnNormalized runs
                // only after _currentState is settled, because its countdown check reads it.
                ShowAdditionalWorker.Set(false);
                RefreshOnNormalized(user);
                State.Set((int)_currentState);
            }
            else
            {
                // An out-of-range index shows sample data instead of a real worker.
                RefreshFake();
            }
        }

        /// <summary>
        /// Opens building info for the worker's building and does nothing when the worker has no
        /// building.
        /// </summary>
        public void OnBuildingClick()
        {
            using (var user = AppModel.ReadUser())
            {
                var workerInfo = user.Workers.Workers[WorkerIndex.Value];

                if (workerInfo == null || workerInfo.BuildingObject == null)
                    return;

                AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(new UserRef<SceneObject>(user, workerInfo.BuildingObject)));
            }
        }

        /// <summary>
        /// Looks for the first standard slot with no building on it; if none is free, nothing
        /// opens. openWorkersTab chooses between the workers tab and the regular buildings tab.
        /// </summary>
        private void ShowBuildingShop(bool openWorkersTab = false)
        {
            using (var user = AppModel.ReadUser())
            {
                var freeBuildSlot = StaticData.Current.SlotData.Slots.FirstOrDefault(s => (user.Sector.GetBuildingOnSlot(s.Id) == null) && (s.KindId == Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info.SlotKindId.Standard));

                if (freeBuildSlot != null)
                {
                    AppViewModel.Forms.Open(FormType.BuildingShopForm, new BuildingShopContext.State { SlotId = freeBuildSlot.Id, TabToOpen = openWorkersTab ? BuildingShopContext.Tabs.Workers : BuildingShopContext.Tabs.RegularBuildings });
                }
            }
        }

        /// <summary>
        /// Reads the building reference, and the price only for a crystal boost, inside the read
        /// scope. The actions themselves run after that scope is disposed.
        /// </summary>
        private void BoostBuilding()
        {
            UserRef<SceneObject> buildingRef;
            Resources prices = null;

            using (var user = AppModel.ReadUser())
            {
                var workerInfo = user.Workers.Workers[WorkerIndex.Value];

                if (workerInfo == null || workerInfo.BuildingObject == null)
                    return;

                buildingRef = new UserRef<SceneObject>(user, workerInfo.BuildingObject);

                if (_actionType == ActionTypes.BoostWithCrystals)
                {
                    prices = user.Shop.GetInstantObjectBoostPrice(workerInfo.BuildingObject);
                }
            }

            switch (_actionType)
            {
                case ActionTypes.BoostWithItems:
                    AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(buildingRef));
                    break;
                case ActionTypes.FreeBoost:
                    new BuyBuildingBoostCmd(buildingRef).Execute();
                    break;
                case ActionTypes.BoostWithCrystals:
                    // Opens the confirmation popup only if a price exists and
                    // MiniBankHelper.CheckAndOpen approves it; the boost command runs only from
                    // the popup's callback.
                    if (prices != null && MiniBankHelper.CheckAndOpen(prices))
                    {
                        AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, PurchaseConfirmationContext.State.MakePurchaseConfirmation(prices, () => new BuyBuildingBoostCmd(buildingRef).Execute()));
                    }
                    break;
            }
        }

        /// <summary>
        /// A regular purchase always goes through; an additional-worker purchase goes through only
        /// while that offer is shown.
        /// </summary>
        private void BuyWorker(bool isAdditionalWorker)
        {
            if (!isAdditionalWorker || ShowAdditionalWorker)
            {
                ConstructionWorkerHelper.BuyAndUseWorker(isAdditionalWorker, _blackMarketItemTypeId);
            }
        }

        // Обновление кнопки
        private void UpdateBuyWorkerButton()
        {
            HasAction.Set(true);
            _actionType = ActionTypes.BuyWorker;
            ActionType.Set((int)_actionType);
            ActionText.SetLocalizedValue("controls-actionPanel-build-buyWorkerAction");
        }

        /// <summary>
        /// Chooses BoostWithItems if the user owns any boost item type with a positive TimeSeconds,
        /// otherwise BoostWithCrystals. Item types with TimeSeconds of 0 never count.
        /// </summary>
        private void UpdateBoostButton(UserReadContext user)
        {
            HasAction.Set(true);

            var boostItems = StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[(int)BlackMarketItemTypeId.BoostItems];
            var boostItemInInventory = boostItems.Where((BlackMarketItem item) => item.BoostData.TimeSeconds > 0).Any((BlackMarketItem itemType) => user.BlackMarket.BoughtItems.FirstOrDefault((UserBlackMarketItem item) => itemType.Id == (int)item.TypeId) != null);

            _actionType = boostItemInInventory ? ActionTypes.BoostWithItems : ActionTypes.BoostWithCrystals;

            ActionType.Set((int)_actionType);
            ActionText.SetLocalizedValue("controls-actionPanel-build-boostAction");
        }

        /// <summary>
        /// In ReadyForBuy, the image opens the shop on the workers tab; in any other state it acts
        /// like the action button.
        /// </summary>
        public void OnImageClick()
        {
            if (_currentState == States.ReadyForBuy)
            {
                ShowBuildingShop(true);
            }
            else
            {
                OnActionButtonClick();
            }
        }

        /// <summary>
        /// A Disabled state matches no case, so the click does nothing.
        /// </summary>
        public void OnActionButtonClick()
        {
            switch (_currentState)
            {
                case States.ReadyForBuy:
                    BuyWorker(false);
                    break;
                case States.IsBusy:
                    BoostBuilding();
                    break;
                case States.Ready:
                    ShowBuildingShop();
                    break;
            }
        }

        /// <summary>
        /// Ignored in any state other than ReadyForBuy.
        /// </summary>
        public void OnAdditionalWorkerClick()
        {
            if (_currentState == States.ReadyForBuy)
            {
                BuyWorker(true);
            }
        }
    }
}
