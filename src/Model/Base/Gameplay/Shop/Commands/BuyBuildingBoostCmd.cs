/*
 * Boost command for a building under construction: the constructor checks that the reference
 * points to a building, and FillInput sends the next level and the object's Id. The building's
 * local notification is also keyed by that Id. Timing changes and undo come from
 * BuySceneObjectBoostCmd, which calls the two notification hooks here.
 */
using System;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
	public class BuyBuildingBoostCmd : BuySceneObjectBoostCmd
	{
		public BuyBuildingBoostCmd(UserRef<SceneObject> sceneObjectRef, int? blackMarketItemId = null) : base(blackMarketItemId)
		{
			SceneObjectRef = sceneObjectRef;

			using (UserReadContext context = AppModel.ReadUserOrUseCurrent())
			{
				SceneObject so = SceneObjectRef.Get(context);
				if (!so.IsBuilding)
					throw new ArgumentException("sceneObjectRef");
			}
		}

		protected override void FillInput(UserReadContext user, Input input)
		{
			SceneObject so = SceneObjectRef.Get(user);

			input.TypeId = BoostTypeId.InstantBuilding;
			input.RequestedObjectLevel = so.Level + 1;
			input.ObjectId = so.Id;
		}

		protected override void ScheduleLocalNotification(Input input, SceneObject sceneObject)
		{
			// With no finish time there is nothing to schedule, so the cancel-then-schedule pair
			// in Undo just leaves the notification cancelled.
			if (sceneObject.ConstructionInfo.ConstructionFinishTime == null)
				return;

			var date = (DateTime)sceneObject.ConstructionInfo.ConstructionFinishTime;
			AppModel.LocalNotifications.ScheduleBuilding((int)sceneObject.Id, date);
		}

		protected override void CancelLocalNotification(Input input, SceneObject sceneObject)
		{
			AppModel.LocalNotifications.CancelBuilding((int)sceneObject.Id);
		}
	}
}
