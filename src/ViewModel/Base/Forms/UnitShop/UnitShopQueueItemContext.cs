/*
 * Presents one troop training queue, chosen by TroopsGroupId, for the unit shop. It shows the
 * first order's progress, count and times, lists the remaining orders, and gives the gold prices
 * to finish the first order or the whole queue at once. Set has to supply the group id before any
 * refresh, because Refresh looks up orders by TroopsGroupId. Refresh caches the first order and
 * the order list in fields, rebuilds FirstItem only when the first order changed, and then calls
 * RefreshOnNormalized. RefreshOnNormalized formats the times and stores the boost prices that the
 * click handlers later pay. ForceBoost decides whether a boost click asks to confirm a gold
 * purchase or opens the boost form instead.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.UnitShop
{
    public class UnitShopQueueItemContext : RefreshableContext, ISettableContext<UnitShopQueueItemContext.State>
    {
        public readonly UnitShopInnerQueueItemContext FirstItem = new UnitShopInnerQueueItemContext();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty FirstUnitTypeName = new StringProperty();
        public readonly StringProperty TotalTrainingTime = new StringProperty();
        public readonly StringProperty BoostCost = new StringProperty();
        public readonly StringProperty BoostAllCost = new StringProperty();
        public readonly StringProperty FirstUnitsCount = new StringProperty();
        public readonly StringProperty FirstUnitsTrainingTime = new StringProperty();
        public readonly StringProperty NextUnitTimeLeft = new StringProperty();
        public readonly BoolProperty ForceBoost = new BoolProperty();
        public readonly FloatProperty StartValue = new FloatProperty();
        public readonly FloatProperty LeftTime = new FloatProperty();
        public readonly BoolProperty IsActive = new BoolProperty();
        public readonly BoolProperty ProgressIsEmpty = new BoolProperty();
        public readonly Collection<UnitShopInnerQueueItemContext> Queue = new Collection<UnitShopInnerQueueItemContext>();

        public TroopsGroupId TroopsGroupId { get; private set; }

        /// <summary>
        /// Refresh fills _firstOrder and _orders, and RefreshOnNormalized reads them; a null
        /// _firstOrder means the group has nothing in training.
        /// </summary>
        private TroopsOrder _firstOrder;
        private TroopsOrder[] _orders;
        /// <summary>
        /// These prices are captured at the last RefreshOnNormalized and are the amounts the boost
        /// click handlers check and charge.
        /// </summary>
        private Resources _boostAllCost;
        private Resources _boostCost;

        public void Set(State state)
        {
            TroopsGroupId = state.TroopsGroupId;
            Name.SetLocalizedValue(state.NameKey);
        }

        protected override void Subscribe(Model.Base.Gameplay.UserReadContext user)
        {
            Subscriber.Enable<TroopsOrder>(user.Troops.Factory.OnTroopsOrderChanged);
            Subscriber.Enable<Troops>(user.Troops.OnTroopsChanged);
            Subscriber.EnableOnNormalized(user);
            // ForceBoost is true when the user has bought no time boost items, and it is only
            // evaluated here at subscription time.
            ForceBoost.Set(!BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems));
        }

        protected override void RefreshOnNormalized(Model.Base.Gameplay.UserReadContext user)
        {
            // Without a first order the block is hidden and nothing else is updated.
            IsActive.Set(_firstOrder != null);
            if (_firstOrder == null)
            {
                return;
            }
            var totalTrainingTime = user.Troops.Factory.GetOrderTotalTimeLeft(_firstOrder);
            // A missing time, or one second or less, counts as empty; for example 0.8 s left gives
            // empty. In that case the training time strings keep their previous values and only
            // NextUnitTimeLeft is cleared.
            bool isEmpty = !totalTrainingTime.HasValue || totalTrainingTime.Value.TotalSeconds <= 1;
            ProgressIsEmpty.Set(isEmpty);
            var nextUnitTimeLeft = string.Empty;
            if (!isEmpty)
            {
                FirstUnitsTrainingTime.Set(FormatHelper.GetDateTimeString(totalTrainingTime.Value, DateFormatModes.Full));
                var nextUnitLeftTime = _firstOrder.ConstructionInfo.LeftTime;
                // The count test reduces to PendingCount != 1. With 5 total and 1 pending, 4
                // equals 4, so no separate next-unit line is shown.
                if (nextUnitLeftTime.HasValue && _firstOrder.TotalCount - _firstOrder.PendingCount != _firstOrder.TotalCount - 1)
                {
                    nextUnitTimeLeft = "forms-unitShop-queueTab-nextTroopTimeLeft".Localize(FormatHelper.GetDateTimeString(nextUnitLeftTime.Value, DateFormatModes.Short));
                }
                // The total covers every order of the group in _orders, not just the first one.
                TotalTrainingTime.Set(FormatHelper.GetDateTimeString(Forms.Boost.ConstructionViewModelInfo.GetTotalQeueueTime(user, _orders), DateFormatModes.ThreeValues));
            }

            NextUnitTimeLeft.Set(nextUnitTimeLeft);
            // The queue price uses a fresh order list, and the single price uses the order held by
            // FirstItem; the gold amounts are truncated to int for display.
            _boostAllCost = user.Shop.GetInstantTroopsQueuePrice(user.Troops.Factory.GetOrders(TroopsGroupId));
            _boostCost = user.Shop.GetInstantTroopsOrderPrice(FirstItem.OrderRef.Get(user));
            BoostAllCost.Set((int)_boostAllCost.GoldMoney);
            BoostCost.Set((int)_boostCost.GoldMoney);
        }

        protected override void Refresh(Model.Base.Gameplay.UserReadContext user)
        {
            _firstOrder = user.Troops.Factory.GetFirstOrder(TroopsGroupId);
            _orders = user.Troops.Factory.GetOrders(TroopsGroupId);
            IsActive.Set(_firstOrder != null);
            if (_firstOrder == null)
            {
                return;
            }
            var firstOrder = FirstItem.OrderRef.Get(user);
            // FirstItem is rebuilt only when it is unset or the first order's id changed, so an
            // unchanged first order keeps its existing inner context.
            if (FirstItem.Type == null || FirstItem.OrderRef.IsNull || firstOrder.Id != _firstOrder.Id)
            {
                var type = StaticData.GetObjectType(_firstOrder.TypeId);
                FirstUnitTypeName.Set(type.Name);
                var orderRef = new UserRef<TroopsOrder>(user, _firstOrder);
                FirstItem.Set(user, type, orderRef);
            }
            // Displays finished over total, e.g. TotalCount 5 and PendingCount 2 gives "(3/5)".
            FirstUnitsCount.Set(string.Format("({0}/{1})", _firstOrder.TotalCount - _firstOrder.PendingCount, _firstOrder.TotalCount));
            var totalProgress = user.Troops.Factory.GetOrderTotalProgress(_firstOrder);
            var totalTimeLeft = user.Troops.Factory.GetOrderTotalTimeLeft(_firstOrder);
            // Progress arrives as a percentage, so 40 becomes 0.4, and a missing value gives 0; an
            // unknown time left becomes positive infinity.
            StartValue.Set((totalProgress.HasValue) ? totalProgress.Value / 100f : 0);
            LeftTime.Set(totalTimeLeft.HasValue ? (float)totalTimeLeft.Value.TotalSeconds : float.PositiveInfinity);
            Queue.Set(GetOrdersContextsWithoutFirst(user, _orders));
            RefreshOnNormalized(user);
        }

        /// <summary>
        /// Runs only while AppModel.IsActive. With ForceBoost, a confirmation popup opens only when
        /// MiniBankHelper.CheckAndOpen accepts _boostCost, and confirming executes the buy command.
        /// Otherwise the order's type id is read inside a ReadUser scope and the boost form opens
        /// for that order.
        /// </summary>
        public void OnBoostClick()
        {
            if (AppModel.IsActive)
            {
                if (ForceBoost)
                {
                    if (MiniBankHelper.CheckAndOpen(_boostCost))
                    {
                        var cmd = new BuyTroopsOrderBoostCmd(FirstItem.OrderRef);
                        AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, PurchaseConfirmationContext.State.MakePurchaseConfirmation(_boostCost, cmd.Execute));
                    }
                }
                else
                {
                    int typeId;
                    using (var user = AppModel.ReadUser())
                    {
                        typeId = FirstItem.OrderRef.Get(user).TypeId;
                    }
                    
                    AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(FirstItem.OrderRef, typeId));
                }
            }
        }

        /// <summary>
        /// Same flow as OnBoostClick but for the whole group queue, using _boostAllCost and the
        /// group id.
        /// </summary>
        public void OnBoostAllClick()
        {
            if (ForceBoost)
            {
                if (MiniBankHelper.CheckAndOpen(_boostAllCost))
                {
                    var cmd = new BuyTroopsQueueBoostCmd(TroopsGroupId);
                    AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, PurchaseConfirmationContext.State.MakePurchaseConfirmation(_boostAllCost, cmd.Execute));
                }
            }
            else
            {
                AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(TroopsGroupId));
            }
        }

        /// <summary>
        /// Lazily yields one inner context per order starting at index 1, because the first order
        /// is shown through FirstItem; a list of zero or one order yields nothing.
        /// </summary>
        private static IEnumerable<UnitShopInnerQueueItemContext> GetOrdersContextsWithoutFirst(Model.Base.Gameplay.UserReadContext user, IList<TroopsOrder> orders)
        {
            for (int index = 1; index < orders.Count; ++index)
            {
                yield return new UnitShopInnerQueueItemContext().Set(user, StaticData.GetObjectType(orders[index].TypeId), new UserRef<TroopsOrder>(user, orders[index]));
            }
        }

        public class State
        {
            public TroopsGroupId TroopsGroupId;
            public string NameKey;
        }
    }
}
