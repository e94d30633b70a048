/*
 * Buys a new building. The constructor builds a scene object for the type and slot through
 * SceneObjectFactory and passes it as input together with the instant flag. PreEdit places the
 * object in the sector after BuildingCmd has charged and started it, and Undo removes it after the
 * base refunds.
 */
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    public class BuyBuildingCmd : BuildingCmd
    {
        public BuyBuildingCmd(SceneObjectType type, int slotId, bool instantBuy = false)
        {
            var sceneObject = SceneObjectFactory.MakeBuyingBuilding(type, slotId);
            Init("Buy", new Input {SceneObject = sceneObject, BuyInstantly = instantBuy});
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            base.PreEdit(user, input);
            user.Sector.PlaceObject(input.SceneObject);
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            base.Undo(user, input);
            user.Sector.RemoveSceneObject(input.SceneObject);
            return false;
        }
    }
}
