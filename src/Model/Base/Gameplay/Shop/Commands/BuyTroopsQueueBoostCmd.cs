/*
 * Boosts every order in one troops group at once, sending the group id as ObjectId. Validate
 * applies the same income minimum and resource check as the single-order boost. The orders are
 * changed in Edit, after the server reply, and the base Edit runs last. Each order is normalized
 * right after it changes, so the state the next order sees already includes the earlier changes.
 */
using System;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Normalization;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    public class BuyTroopsQueueBoostCmd : BuyBoostCmd
    {
        #region Constructors and Destructor

        public BuyTroopsQueueBoostCmd(TroopsGroupId troopsGroupId, int? blackMarketItemId = null)
            : base(blackMarketItemId)
        {
            _troopsGroupId = troopsGroupId;
        }

        #endregion

        #region Instance Methods

        protected override void FillInput(UserReadContext user, Input input)
        {
            // The group id is sent in the ObjectId slot.
            input.ObjectId = (int)_troopsGroupId;
            input.TypeId = BoostTypeId.InstantTroopsQueue;
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            base.Validate(user, input);

            SectorResources res = NEventBase.CalculateSectorResources(user, user.Normalization.Time, false);
            res.RealPerHour.Add(NEventBase.CalculateTroopsResources(user));

            // A minimum of 0 turns this check off. Otherwise, money income at or below the minimum
            // is rejected.
            if (StaticData.Current.MinimalMoneyBalance != 0 && res.RealPerHour.Money <= StaticData.Current.MinimalMoneyBalance)
            {
                throw new ClientLogicException(ErrorCode.Shop_TooLowMoneyBalance, "Too low credits balance to boost troops");
            }

            if (input.BlackMarketItemId == null && !user.Resources.IsEnough(input.Price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
            }
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            if (input.ObjectId == null)
            {
                throw new ClientLogicException(ErrorCode.Boost_ObjectIdNotSet, "ObjectId should be supplied for object boost");
            }

            TroopsFactoryWrapper fabric = user.Troops.Factory;
            // An empty group leaves every order unchanged, and only the base Edit runs.
            TroopsOrder[] troopsOrders = fabric.GetOrders((TroopsGroupId)input.ObjectId.Value);
            if (troopsOrders.Length > 0)
            {
                if (Item == null)
                {
                    // With no item, each order is set to finish now and normalized in turn.
                    foreach (var order in troopsOrders)
                    {
                        order.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                        order.ConstructionInfo.InstantFinish = true;
                        order.FinishAll = true;
                        Normalizer.Normalize(user, user.Normalization.Time);
                    }
                }
                else
                {
                    // The boost passes down the queue. Whatever BoostTime remains on an order
                    // after normalization becomes the boost for the next order. Example: set 3600
                    // s with 1200 s left, and the next order gets 1200 s. A null remainder stops
                    // the loop.
                    TimeSpan boostTime = TimeSpan.FromSeconds(Item.BoostData.TimeSeconds);
                    foreach (var order in troopsOrders)
                    {
                        order.BoostTime = boostTime;
                        order.BoostNormalizationTime = user.Normalization.Time;
                        Normalizer.Normalize(user, user.Normalization.Time);
                        if (order.BoostTime == null)
                        {
                            break;
                        }
                        boostTime = order.BoostTime.Value;
                    }
                }
            }
            
            // Base handling runs after the orders have been changed.
            base.Edit(user, input, output);
        }

        #endregion

        #region Fields

        private readonly TroopsGroupId _troopsGroupId;

        #endregion
    }
}
