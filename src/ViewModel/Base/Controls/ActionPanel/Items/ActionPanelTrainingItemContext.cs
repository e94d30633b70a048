/*
 * Shows one troops group in the action panel in one of three states (training in progress, empty
 * or locked) and handles its buttons. Refresh works out the state from the group's first order. It
 * stores that order, its unit type and any missing technology or building in fields, and chooses
 * whether a boost uses owned items or crystals. RefreshOnNormalized reads those fields to update
 * progress, time left and the crystal price without looking the order up again. The click handlers
 * also act on these fields, so what they do follows the last Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Base.Forms.Embassy.Emblem;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Base.Forms.UnitShop;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.ActionPanel.Items
{
    public class ActionPanelTrainingItemContext : RefreshableContext
    {
        /// <summary>
        /// Display state of the item; its int value is published through ActionType and also
        /// decides what OnActionButtonClick opens.
        /// </summary>
        private enum ActionTypes
        {
            GroupInProgress,
            GroupIsEmpty,
            GroupIsLocked
        }

        /// <summary>
        /// Chooses how the boost button acts: BoostWithItems opens the boost form,
        /// BoostWithCrystals asks for an instant purchase confirmation.
        /// </summary>
        private enum BoostTypes
        {
            BoostWithItems,
            BoostWithCrystals
        }

        /// <summary>
        /// Fixed for the item's lifetime; every lookup in Refresh and the unit shop tab are based
        /// on it.
        /// </summary>
        private readonly TroopsGroupId _currentGroup;
        private ActionTypes _actionType;
        private BoostTypes _boostType;
        private SceneObjectType _currentSot;
        /// <summary>
        /// First order of the group as cached by Refresh, or null when nothing is training;
        /// RefreshOnNormalized and OnBoostButtonClick rely on this cached value.
        /// </summary>
        private TroopsOrder _currnetOrder;
        /// <summary>
        /// Written only in the locked branch of Refresh; it filters the technology subscription and
        /// is opened first by OnShowRequiredButtonClick.
        /// </summary>
        private SceneObjectType _lockedTech;
        /// <summary>
        /// Written only in the locked branch of Refresh; it filters the building subscription and
        /// is opened when no locking technology was found.
        /// </summary>
        private SceneObjectType _lockedBuilding;

        public readonly IntProperty Group = new IntProperty();
        public readonly IntProperty ActionType = new IntProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty BadgeText = new StringProperty();
        public readonly IntProperty TroopsType = new IntProperty();
        public readonly FloatProperty Progress = new FloatProperty();
        public readonly StringProperty TimeLeft = new StringProperty();
        public readonly StringProperty ActionText = new StringProperty();
        public readonly IntProperty BoostCost = new IntProperty();
        public readonly IntProperty BoostType = new IntProperty();

        /// <summary>
        /// The group is also published as an int through Group so the view can bind to it.
        /// </summary>
        public ActionPanelTrainingItemContext(TroopsGroupId group)
        {
            _currentGroup = group;
            Group.Set((int) _currentGroup);
        }

        /// <summary>
        /// Fills fixed sample values into every displayed property instead of reading user data.
        /// </summary>
        protected override void RefreshFake()
        {
            ActionType.Set((int) ActionTypes.GroupInProgress);
            Name.Set("Worker 1");
            BadgeText.Set(string.Empty);
            TroopsType.Set((int) TroopsTypeId.InfantryUnit1);
            Progress.Set(0.5f);
            TimeLeft.Set("12м. 33с.");
            BoostCost.Set(1500);
            BoostType.Set((int) BoostTypes.BoostWithItems);
            ActionText.Set("Изучить");
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Troops.Factory.OnTroopsOrderChanged);
            // A technology change refreshes this item only when it is the technology that
            // currently locks the group; with no locked technology the filter is always false.
            Subscriber.Enable(user.Technologies.OnChanged, o => _lockedTech != null && o.TypeId == _lockedTech.Id);
            Subscriber.Enable(user.Sector.OnBuildingFinished,
                              o => _lockedBuilding != null && o.TypeId == _lockedBuilding.Id);
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
            Subscriber.EnableOnNormalized();
        }

        /// <summary>
        /// Works from the order cached by the last Refresh; with no order it resets progress, time
        /// and cost and stops.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            TroopsOrder order = _currnetOrder;
            if (order == null)
            {
                Progress.Set(0f);
                TimeLeft.Set(string.Empty);
                BoostCost.Set(0);
                return;
            }

            TimeSpan? left = user.Troops.Factory.GetOrderTotalTimeLeft(order);
            int? progress = user.Troops.Factory.GetOrderTotalProgress(order);

            if (progress.HasValue)
            {
                // The factory reports progress as a percentage, so 50 becomes 0.5 here.
                Progress.Set(progress.Value/100f);
                // Time is hidden when unknown or one second or less, so 0.8 seconds left shows an
                // empty string.
                bool canShow = left != null && left.Value.TotalSeconds > 1;
                TimeLeft.Set(canShow
                                 ? FormatHelper.GetDateTimeString(left.Value, DateFormatModes.Short, true, false, false, false)
                                 : string.Empty);
            }
            else
            {
                Progress.Set(0f);
                TimeLeft.Set(string.Empty);
            }

            // The crystal price is recomputed on each pass only for crystal boosts; for item
            // boosts BoostCost keeps the 0 set in Refresh.
            if (_boostType == BoostTypes.BoostWithCrystals)
            {
                Resources instantPrice = user.Shop.GetInstantTroopsOrderPrice(order);
                // A missing price shows as 0; GoldMoney is cast to int, so any fraction is
                // dropped.
                BoostCost.Set(instantPrice == null ? 0 : (int)instantPrice.GoldMoney);
            }
        }

        protected override void Refresh(UserReadContext user)
        {
            // Only the first order of the group is shown, even if several are queued.
            _currnetOrder = user.Troops.Factory.GetFirstOrder(_currentGroup);

            if (_currnetOrder == null)
            {
                // With no order, the group is either open for training (empty) or locked by
                // missing requirements.
                if (user.Troops.Factory.IsOrderEnabled(user, _currentGroup))
                {
                    _actionType = ActionTypes.GroupIsEmpty;
                }
                else
                {
                    _actionType = ActionTypes.GroupIsLocked;
                    TroopsTypeId unitId = TroopsTypeId.InfantryUnit1;
                    // Maps the group to its first unit type, whose purchase requirements tell what
                    // locks the group; a group not listed keeps InfantryUnit1.
                    switch (_currentGroup)
                    {
                        case TroopsGroupId.Infantry:
                            unitId = TroopsTypeId.InfantryUnit1;
                            break;
                        case TroopsGroupId.Armoured:
                            unitId = TroopsTypeId.ArmoredUnit1;
                            break;

                        case TroopsGroupId.Artillery:
                            unitId = TroopsTypeId.ArtilleryUnit1;
                            break;

                        case TroopsGroupId.Aerospace:
                            unitId = TroopsTypeId.AirUnit1;
                            break;
                    }

                    SceneObjectType unitSot = StaticData.GetObjectType((int) unitId);
                    IEnumerable<SceneObjectType> missingTypes =
                        user.Buying.GetBuyingObject(unitSot).Buyable.MissingObjects.Select(
                            o => StaticData.GetObjectType(o.TypeId));
                    // Materialised once so that both searches below walk the same list instead of
                    // re-running the query.
                    List<SceneObjectType> missingList = missingTypes.ToList();
                    // Only the first missing technology and the first missing building are kept;
                    // either is null when none of that kind is missing.
                    _lockedTech = missingList.FirstOrDefault(type => type.IsTechnology);
                    _lockedBuilding = missingList.FirstOrDefault(type => type.IsBuilding);
                }

                // No unit type while the group has no order, which also makes OnBoostButtonClick
                // do nothing.
                _currentSot = null;
            }
            else
            {
                _actionType = ActionTypes.GroupInProgress;
                _currentSot = StaticData.GetObjectType(_currnetOrder.TypeId);
            }

            ActionType.Set((int) _actionType);

            switch (_actionType)
            {
                case ActionTypes.GroupInProgress:
                    // Guards against a null unit type from StaticData; in that case only
                    // ActionType is updated.
                    if (_currentSot != null && _currnetOrder != null)
                    {
                        TroopsType.Set(_currentSot.Id);
                        Name.Set(_currentSot.Name);

                        long total = _currnetOrder.TotalCount;
                        long pending = _currnetOrder.PendingCount;
                        // The badge shows finished out of total, e.g. total 10 and pending 4 gives
                        // "6/10".
                        BadgeText.Set(string.Format("{0}/{1}", total - pending, total));

                        // Candidate boost items are the black market entries under key 5 whose
                        // boost time is positive.
                        IEnumerable<BlackMarketItem> items =
                            StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[5].Where(
                                item => item.BoostData.TimeSeconds > 0);

                        // If the user has bought any of those items, the boost uses items and
                        // shows cost 0; otherwise it uses crystals and the price is filled in by
                        // RefreshOnNormalized.
                        if (items.Any(
                            item => user.BlackMarket.BoughtItems.FirstOrDefault(bi => item.Id == (int) bi.TypeId) != null))
                        {
                            _boostType = BoostTypes.BoostWithItems;
                            BoostCost.Set(0);
                        }
                        else
                        {
                            _boostType = BoostTypes.BoostWithCrystals;
                        }

                        BoostType.Set((int) _boostType);
                    }
                    break;

                case ActionTypes.GroupIsEmpty:
                    Name.Set(TroopsTypeInfoHelper.GetUnitGroup(_currentGroup));
                    BadgeText.Set(string.Empty);
                    ActionText.SetLocalizedValue("controls-actionPanel-training-toUnitsShop");
                    break;

                case ActionTypes.GroupIsLocked:
                    Name.Set(TroopsTypeInfoHelper.GetUnitGroup(_currentGroup));
                    BadgeText.Set(string.Empty);
                    ActionText.SetLocalizedValue("controls-actionPanel-training-open");
                    break;
            }
        }

        /// <summary>
        /// Does nothing unless the last Refresh found an order and its unit type; the price is
        /// computed before the branch even though only the crystal path uses it.
        /// </summary>
        public void OnBoostButtonClick()
        {
            if (_currnetOrder == null || _currentSot == null)
            {
                return;
            }

            using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
            {
                // The order is wrapped in a UserRef so the boost form and the purchase command
                // both receive it tied to this user.
                var orderRef = new UserRef<TroopsOrder>(user, _currnetOrder);
                Resources price = user.Shop.GetInstantTroopsOrderPrice(_currnetOrder);

                if (_boostType == BoostTypes.BoostWithItems)
                {
                    AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(orderRef, _currentSot.Id));
                }
                else if (_boostType == BoostTypes.BoostWithCrystals)
                {
                    // The confirmation popup opens only when CheckAndOpen returns true for the
                    // price.
                    if (MiniBankHelper.CheckAndOpen(price))
                    {
                        // The popup is given the Execute method of a new BuyTroopsOrderBoostCmd
                        // for this order as its purchase action.
                        AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup,
                                                 PurchaseConfirmationContext.State.MakePurchaseConfirmation(price,
                                                                                                            new
                                                                                                                BuyTroopsOrderBoostCmd(
                                                                                                                orderRef).
                                                                                                                Execute));
                    }
                }
            }
        }

        /// <summary>
        /// Both the in-progress and the empty states lead to the unit shop; the locked state leads
        /// to the requirement that blocks the group.
        /// </summary>
        public void OnActionButtonClick()
        {
            switch (_actionType)
            {
                case ActionTypes.GroupInProgress:
                case ActionTypes.GroupIsEmpty:
                    OnShowUnitsShopButtonClick();
                    break;

                case ActionTypes.GroupIsLocked:
                    OnShowRequiredButtonClick();
                    break;
            }
        }

        /// <summary>
        /// Opens the unit shop on its queue tab whatever the group is.
        /// </summary>
        public void OnShowUnitsShopQueueButtonClick()
        {
            AppViewModel.Forms.Open(FormType.UnitShopForm,
                                    new UnitShopBaseContext.State(UnitShopBaseContext.Tab.Queue));
        }

        /// <summary>
        /// The shop tab follows the group; a group not listed falls back to the infantry tab.
        /// </summary>
        private void OnShowUnitsShopButtonClick()
        {
            UnitShopBaseContext.Tab tab = UnitShopBaseContext.Tab.Infantry;
            switch (_currentGroup)
            {
                case TroopsGroupId.Infantry:
                    tab = UnitShopBaseContext.Tab.Infantry;
                    break;
                case TroopsGroupId.Armoured:
                    tab = UnitShopBaseContext.Tab.Armoured;
                    break;
                case TroopsGroupId.Artillery:
                    tab = UnitShopBaseContext.Tab.Artillery;
                    break;
                case TroopsGroupId.Aerospace:
                    tab = UnitShopBaseContext.Tab.Aerospace;
                    break;
            }

            AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopBaseContext.State(tab));
        }

        /// <summary>
        /// A missing technology takes precedence over a missing building; if neither was recorded,
        /// nothing opens.
        /// </summary>
        private void OnShowRequiredButtonClick()
        {
            if (_lockedTech != null)
            {
                AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(_lockedTech));
            }
            else if (_lockedBuilding != null)
            {
                RelatedObjItemContext.ShowRequiredBuilding(_lockedBuilding);
            }
        }
    }
}
