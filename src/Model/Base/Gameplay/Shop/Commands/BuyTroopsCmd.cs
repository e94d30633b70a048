/*
 * Orders a batch of troops of one type from the troops factory. Validate prices the next level,
 * scales it by the troop count and checks resources. PreEdit takes that price and adds the factory
 * order, recording whether it became the group's first order. Edit matches the server's price and
 * finish time, clears faster-build flags for certain unit types, reports the purchase to alliance
 * missions and schedules a notification. Undo removes the order and returns the price. Validate
 * must run before PreEdit, because PreEdit spends the _price that Validate computed.
 */
using System;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    public class BuyTroopsCmd : BuyCmd
    {
        #region Constructors and Destructor

        /// <summary>
        /// Non-troop objects are rejected before Init runs.
        /// </summary>
        public BuyTroopsCmd(Common.SceneObjects.SceneObject sceneObject)
        {
            if (!sceneObject.IsTroops)
            {
                throw new ArgumentException("!IsTroops");
            }

            Init("Buy", new Input { SceneObject = sceneObject });
        }

        #endregion

        #region Instance Methods

        protected override void Validate(UserReadContext user, Input input)
        {
            base.Validate(user, input);

            Common.SceneObjects.SceneObject sceneObject = input.SceneObject;
            // Example: a unit price of 50 money with a count of 10 scales to 500.
            _price = user.Shop.GetPrice(sceneObject.Type, sceneObject.Level + 1);
            _price.Scale(sceneObject.TroopsInfo.Count);
            if (!user.Resources.IsEnough(_price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "not enought resources");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            base.PreEdit(user, input);

            Common.SceneObjects.SceneObject sceneObject = input.SceneObject;
            // The same _price is returned by Undo.
            user.Resources.Substract(_price);
            // _firstOrderAdded is filled through the out parameter, and Edit uses it to decide
            // whether to set the finish time and schedule a notification.
            user.Troops.Factory.AddOrder(user, sceneObject.Type, sceneObject.TroopsInfo.Count, user.Normalization.Time, out _firstOrderAdded);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            base.Edit(user, input, output);

            Common.SceneObjects.SceneObject sceneObject = input.SceneObject;
            // This is the group's first order. It is used below only when this command added that
            // first order.
            TroopsOrder order = user.Troops.Factory.GetFirstOrder(sceneObject.Type.TroopsInfo.GroupId);
            
            // Adds the local price minus the server price, so a lower server charge is handed
            // back.
            if (_price.NotEquals(output.Price))
            {
                user.Resources.Add(_price.Substract(output.Price));
            }
            if (_firstOrderAdded)
            {
                // Only the first order in a group receives the server's finish time.
                order.ConstructionInfo.ConstructionFinishTime = output.FinishTime;
            }
            // Each unit type and its Gold variant clear the same matching faster-build flag.
            if (sceneObject.TypeId == (int)Troops.TroopsTypeId.InfantryUnit1 || sceneObject.TypeId == (int)Troops.TroopsTypeId.InfantryUnit1Gold)
            {
                user.ConstructionData.BuildTrooperFaster = false;
            }
            if (sceneObject.TypeId == (int)Troops.TroopsTypeId.InfantryUnit2 || sceneObject.TypeId == (int)Troops.TroopsTypeId.InfantryUnit2Gold)
            {
                user.ConstructionData.BuildDogFaster = false;
            }
            if (sceneObject.TypeId == (int)Troops.TroopsTypeId.AirUnit1 || sceneObject.TypeId == (int)Troops.TroopsTypeId.AirUnit1Gold)
            {
                user.ConstructionData.BuildReconFaster = false;
            }

            // Counts the whole batch toward alliance missions.
            user.Alliance.Missions.ProcessBuyTroops(sceneObject.TypeId, sceneObject.TroopsInfo.Count);

            if (_firstOrderAdded)
            {
                SceneObjectType type = StaticData.GetObjectType(sceneObject.TypeId);
                // Ends at now plus the first order's total time left. A null time left counts as
                // zero, so the end is now.
                DateTime endTime = user.Normalization.Time + user.Troops.Factory.GetFirstOrderTotalTimeLeft(type.TroopsInfo.GroupId).GetValueOrDefault();
                AppModel.LocalNotifications.ScheduleTroops((int)order.Id, endTime);
            }
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            base.Undo(user, input);

            Common.SceneObjects.SceneObject sceneObject = input.SceneObject;
            // Removes the same type and count that PreEdit ordered.
            user.Troops.Factory.RemoveOrder(sceneObject.Type, sceneObject.TroopsInfo.Count);
            user.Resources.Add(_price);

            return false;
        }

        #endregion

        #region Fields

        private Resources _price;
        private bool _firstOrderAdded;

        #endregion
    }
}
