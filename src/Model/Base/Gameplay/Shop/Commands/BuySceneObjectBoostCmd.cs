/*
 * Shared boost logic for a scene object under construction, used for buildings and technologies.
 * Subclasses set SceneObjectRef in their constructors and supply the notification hooks, which
 * PreEdit and Undo call as the finish time changes. PreEdit saves both times, then either finishes
 * the object now or shifts both times earlier by the black market item's boost seconds. Undo
 * restores the times and rebuilds the notification.
 */
using System;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
	public abstract class BuySceneObjectBoostCmd : BuyBoostCmd
	{
		protected UserRef<SceneObject> SceneObjectRef;

		private DateTime _prevFinishTime;
		private DateTime _prevStartTime;

		protected BuySceneObjectBoostCmd(int? blackMarketItemId) : base(blackMarketItemId)
		{
		}
		
		protected override void Validate(UserReadContext user, Input input)
		{
			base.Validate(user, input);

			// ObjectId is set by FillInput in the subclasses.
			if (input.ObjectId == null)
				throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing,
					"Object not found or not constructing");

			SceneObject so = SceneObjectRef.Get(user);

			if (so == null || !so.InProgress)
				throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing,
					"Object not found or not constructing");

			if (so.BuildingInfo != null && so.BuildingInfo.Broken)
				throw new ClientLogicException(ErrorCode.Boost_CannotBoostBrokenBuilding,
					"Can not boost broken building");

			if (so.Type.BuildingInfo != null && so.Type.BuildingInfo.BoostIsNotAllowed)
				throw new ClientLogicException(ErrorCode.Boost_CannotBoostBuilding,
					"Can not boost broken building");

			// With no item and a known price the user must be able to pay; a null price skips the
			// check.
			if (input.BlackMarketItemId == null && input.Price != null && !user.Resources.IsEnough(input.Price))
				throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
		}

		protected override void PreEdit(UserEditContext user, Input input)
		{
			SceneObject so = SceneObjectRef.Get(user);
			// The times change only while the object is still one level below the level in the
			// input; on a mismatch the code skips straight to setting InstantFinish.
			if (input.RequestedObjectLevel != null && input.RequestedObjectLevel.Value == so.Level + 1)
			{
				_prevFinishTime = so.ConstructionInfo.ConstructionFinishTime.Value;
				_prevStartTime = so.ConstructionInfo.ConstructionStartTime.Value;
				if (Item == null)
				{
					// Instant finish
					so.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
					CancelLocalNotification(input, so);
				}
				else
				{
					var finishTime = _prevFinishTime;
					finishTime = finishTime.AddSeconds(-Item.BoostData.TimeSeconds);
					// Say the finish is 15:00, the boost is 1800 seconds and the current time is
					// 14:45. The shifted finish of 14:30 is not later than now, so the object
					// finishes at 14:45 and its notification is cancelled.
					if (finishTime > user.Normalization.Time)
					{
						so.ConstructionInfo.ConstructionFinishTime = finishTime;
						so.ConstructionInfo.ConstructionStartTime = _prevStartTime.AddSeconds(-Item.BoostData.TimeSeconds);
						ScheduleLocalNotification(input, so);
					}
					else
					{
						so.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
						CancelLocalNotification(input, so);
					}
				}
			}
			
			so.ConstructionInfo.InstantFinish = true;
			base.PreEdit(user, input);
		}

		protected override bool Undo(UserEditContext user, Input input)
		{
			SceneObject so = SceneObjectRef.Get(user);
			if (input.RequestedObjectLevel != null && input.RequestedObjectLevel.Value == so.Level + 1)
			{
				so.ConstructionInfo.ConstructionFinishTime = _prevFinishTime;
				so.ConstructionInfo.ConstructionStartTime = _prevStartTime;
			}
			so.ConstructionInfo.InstantFinish = false;

			// Cancelling first means the hook schedules afresh from the restored finish time.
			CancelLocalNotification(input, so);
			ScheduleLocalNotification(input, so);

			return base.Undo(user, input);
		}

		protected abstract void ScheduleLocalNotification(Input input, SceneObject sceneObject);
		protected abstract void CancelLocalNotification(Input input, SceneObject sceneObject);
	}
}
