/*
 * Wraps a Buy command for the referenced scene object, with optional instant purchase, under the
 * "Buy" name.
 */
using Assets.Model.Base.Gameplay.Common.SceneObjects;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
	public class UpgradeBuildingCmd: BuildingCmd
	{
		public UpgradeBuildingCmd(UserRef<SceneObject> sceneObjectRef, bool instantBuy = false)
		{
			using (var user = AppModel.ReadUser())
				Init("Buy", new BuyCmd.Input
				{
					SceneObject = sceneObjectRef.Get(user),
					BuyInstantly = instantBuy
				});
		}
	}
}
