/*
 * Boosts a single troops order. With no black market item the order finishes now; with an item,
 * the item's boost duration is attached to the order. Validate rejects the boost when hourly money
 * income, sector plus troops, is at or below a configured minimum. When no item is used, Validate
 * also checks resources for the price. PreEdit and Undo both look the order up by ObjectId and
 * leave it untouched if it is no longer found, and they choose their branch by the same Item test.
 */
using System;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Normalization;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    public class BuyTroopsOrderBoostCmd : BuyBoostCmd
    {
        #region Constructors and Destructor

        /// <summary>
        /// The order reference is resolved in FillInput to get the order id.
        /// </summary>
        public BuyTroopsOrderBoostCmd(UserRef<TroopsOrder> orderRef, int? blackMarketItemId = null)
            : base(blackMarketItemId)
        {
            _orderRef = orderRef;
        }

        #endregion

        #region Instance Methods

        protected override void FillInput(UserReadContext user, Input input)
        {
            TroopsOrder order = _orderRef.Get(user);

            input.ObjectId = order.Id;
            input.TypeId = BoostTypeId.InstantTroopsOrder;
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            base.Validate(user, input);

            // Computes sector income at the current normalization time, then adds troop resources
            // to the hourly figure.
            SectorResources res = NEventBase.CalculateSectorResources(user, user.Normalization.Time, false);
            res.RealPerHour.Add(NEventBase.CalculateTroopsResources(user));

            // A minimum of 0 turns this check off. Example: with a minimum of 100, an hourly money
            // figure of 80 is rejected.
            if (StaticData.Current.MinimalMoneyBalance != 0 && res.RealPerHour.Money <= StaticData.Current.MinimalMoneyBalance)
            {
                throw new ClientLogicException(ErrorCode.Shop_TooLowMoneyBalance, "Too low credits balance to boost troops");
            }

            // When an item is used, no resource check is made.
            if (input.BlackMarketItemId == null && !user.Resources.IsEnough(input.Price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            // ObjectId carries the order id set by FillInput, and it is needed for the lookup
            // below.
            if (input.ObjectId == null)
            {
                throw new ClientLogicException(ErrorCode.Boost_ObjectIdNotSet, "ObjectId should be supplied for object boost");
            }

            TroopsFactoryWrapper fabric = user.Troops.Factory;
            TroopsOrder order = fabric.GetOrder(input.ObjectId.Value);
            if (order != null)
            {
                if (Item == null)
                {
                    // Assumes the order has a finish time. The old value is kept for Undo.
                    _prevFinishTime = order.ConstructionInfo.ConstructionFinishTime.Value;
                    order.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                    order.ConstructionInfo.InstantFinish = true;
                    // FinishAll is set together with InstantFinish, and Undo clears both.
                    order.FinishAll = true;
                }
                else
                {
                    // The item path does not change the finish time directly; it records the boost
                    // length and the time it was applied.
                    order.BoostTime = TimeSpan.FromSeconds(Item.BoostData.TimeSeconds);
                    order.BoostNormalizationTime = user.Normalization.Time;
                }
            }
            
            // Local changes come first, then the base boost handling.
            base.PreEdit(user, input);
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            if (input.ObjectId == null)
            {
                throw new ClientLogicException(ErrorCode.Boost_ObjectIdNotSet, "ObjectId should be supplied for object boost");
            }

            TroopsFactoryWrapper fabric = user.Troops.Factory;
            TroopsOrder order = fabric.GetOrder(input.ObjectId.Value);
            if (order != null)
            {
                // Undo picks its branch by the same Item test, so it reverses whichever branch
                // PreEdit took.
                if (Item == null)
                {
                    order.ConstructionInfo.ConstructionFinishTime = _prevFinishTime;
                    order.ConstructionInfo.InstantFinish = false;
                    order.FinishAll = false;
                }
                else
                {
                    order.BoostTime = null;
                    order.BoostNormalizationTime = null;
                }
            }
            
            return base.Undo(user, input);
        }

        #endregion

        #region Fields

        private DateTime _prevFinishTime;
        private readonly UserRef<TroopsOrder> _orderRef;

        #endregion
    }
}
