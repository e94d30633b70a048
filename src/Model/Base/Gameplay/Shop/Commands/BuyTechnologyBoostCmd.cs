/*
 * Boost command for a technology's research. The constructor checks that the reference points to a
 * technology, and FillInput sends the next level with the technology's TypeId rather than its
 * object Id. Research notifications are keyed by that TypeId too, and the timing and undo logic
 * come from BuySceneObjectBoostCmd.
 */
using System;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
	public class BuyTechnologyBoostCmd : BuySceneObjectBoostCmd
	{
		public BuyTechnologyBoostCmd(UserRef<SceneObject> sceneObjectRef, int? blackMarketItemId = null) : base(blackMarketItemId)
		{
			SceneObjectRef = sceneObjectRef;

			using (UserReadContext context = AppModel.ReadUserOrUseCurrent())
			{
				SceneObject so = SceneObjectRef.Get(context);
				if (!so.IsTechnology)
					throw new ArgumentException("sceneObjectRef");
			}
		}

		protected override void FillInput(UserReadContext user, Input input)
		{
			SceneObject so = SceneObjectRef.Get(user);

			input.TypeId = BoostTypeId.InstantTechnology;
			input.RequestedObjectLevel = so.Level + 1;
			input.ObjectId = so.TypeId;
		}

		protected override void ScheduleLocalNotification(Input input, SceneObject sceneObject)
		{
			// A missing finish time leaves nothing to schedule.
			if (sceneObject.ConstructionInfo.ConstructionFinishTime == null)
				return;
			
			var date = (DateTime) sceneObject.ConstructionInfo.ConstructionFinishTime;
			AppModel.LocalNotifications.ScheduleResearch(sceneObject.TypeId, date);
		}

		protected override void CancelLocalNotification(Input input, SceneObject sceneObject)
		{
			AppModel.LocalNotifications.CancelResearch(sceneObject.TypeId);
		}
	}
}
