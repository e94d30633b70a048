/*
 * Base command for starting construction of a scene object's next level, either at the normal
 * price or instantly. Validate works out the resource price and construction block cost and checks
 * that the user has both. PreEdit starts the upgrade locally and charges both. Edit applies the
 * server's id, times and final prices and refunds any difference, while Undo returns both charges
 * and clears the times. PreEdit, Edit and Undo read the prices Validate cached in fields, so
 * Validate must run first on the same instance.
 */
using System.Linq;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    public abstract class BuildingCmd : BuyCmd
    {
        Resources _price;
        int _constructionBlockPrice;
        bool _buyedWithDiscount;

        protected BuildingCmd()
        {
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            base.Validate(user, input);
            var sceneObject = input.SceneObject;

            // The instant price is used when BuyInstantly is set, otherwise the normal price for
            // the next level.
            _price = !input.BuyInstantly
                         ? user.Shop.GetPrice(sceneObject.Type, sceneObject.NextLevel, true)
                         : user.Shop.GetInstantPrice(sceneObject.Type, sceneObject.NextLevel);

            // Failing either check throws ClientLogicException before anything is charged.
            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "not enought money");

            _constructionBlockPrice = user.Shop.GetConstructionBlockPrice(sceneObject.Type, sceneObject.NextLevel);
            if (user.Invitation.ConstructionBlocks < _constructionBlockPrice)
            {
                throw new ClientLogicException(
                    ErrorCode.Shop_NotEnoughConstructionBlocks,
                    "Not enough construction blocks");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            base.PreEdit(user, input);
            var sceneObject = input.SceneObject;
            // Created here because SetConstructionPeriod and the later steps read
            // ConstructionInfo.
            if (sceneObject.ConstructionInfo == null)
                sceneObject.ConstructionInfo = new ConstructionObjInfo();

            // In BuyBuildingCmd the new object is placed only after this base call, so it has not
            // yet been put in the sector when the count is taken.
            var count = user.Sector.GetBuildings(sceneObject.Type.Id).Count();

            user.ConstructionData.SetConstructionPeriod(
                sceneObject,
                user.Normalization.Time,
                input.BuyInstantly,
                count);

            sceneObject.ConstructionInfo.Constructable.OnConstructionStarted.Enqueue();
            user.Sector.StartUpgrade(sceneObject);
            // The charges use the values cached in Validate; Undo adds back the same amounts.
            user.Resources.Substract(_price);
            user.Invitation.ConstructionBlocks -= _constructionBlockPrice;
            user.Workers.Update();
            user.Buying.Update(true, true);
            // For type id 506 the current discount flag is saved and then cleared, so Undo can
            // restore it.
            if (sceneObject.TypeId == 506)
            {
                _buyedWithDiscount = user.ConstructionData.BuildRobotWithDiscount;
                user.ConstructionData.BuildRobotWithDiscount = false;
            }
            
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            base.Edit(user, input, output);
            var so = input.SceneObject;
            so.Id = output.Id;
            so.ConstructionInfo.ConstructionStartTime = output.Time;
            so.ConstructionInfo.ConstructionFinishTime = output.FinishTime;

            // If the server charged 80 while 100 was held, the difference of 20 is added back.
            if (_price.NotEquals(output.Price))
                user.Resources.Add(_price.Substract(output.Price));

            if (_constructionBlockPrice != output.ConstructionBlockPrice)
            {
                // E.g. 5 held and 3 charged by the server gives +2; 7 charged gives -2.
                user.Invitation.ConstructionBlocks += _constructionBlockPrice - output.ConstructionBlockPrice;
            }

            user.Workers.Update();
            user.Buying.Update(true, true);
            // A local notification is scheduled only when the server returned a finish time.
            if (output.FinishTime != null)
                AppModel.LocalNotifications.ScheduleBuilding((int)so.Id, output.FinishTime.Value);
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            base.Undo(user, input);
            var sceneObject = input.SceneObject;

            user.Resources.Add(_price);
            user.Invitation.ConstructionBlocks += _constructionBlockPrice;

            sceneObject.ConstructionInfo.ConstructionStartTime = null;
            sceneObject.ConstructionInfo.ConstructionFinishTime = null;
            // Fires the finished event after the start and finish times are cleared.
            sceneObject.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();

            user.Workers.Update();
            user.Buying.Update(true, true);
            if (sceneObject.TypeId == 506)
            {
                user.ConstructionData.BuildRobotWithDiscount = _buyedWithDiscount;
            }
            return false;
        }
    }
}
