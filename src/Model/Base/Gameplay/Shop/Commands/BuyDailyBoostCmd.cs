/*
 * Boosts a daily quest that is in progress. Paying with resources cancels the quest's local
 * notification. A black market item instead moves the deadline earlier by the item's boost seconds
 * and reschedules the notification. PreEdit saves the previous deadline so Undo can restore it and
 * reschedule the notification at that time.
 */
using System;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
	public class BuyDailyBoostCmd : BuyBoostCmd
	{
		private UserRef<QuestState> _dailyStateRef;
		private DateTime _prevFinishTime;

		public BuyDailyBoostCmd(UserRef<QuestState> dailyStateRef, int? blackMarketItemId = null) : base(blackMarketItemId)
		{
			_dailyStateRef = dailyStateRef;
		}

		protected override void FillInput(UserReadContext user, Input input)
		{
			QuestState questState = _dailyStateRef.Get(user);
			input.ObjectId = questState.QuestId;
			input.TypeId = BoostTypeId.DailyQuest;
		}

		protected override void Validate(UserReadContext user, Input input)
		{
			base.Validate(user, input);
			
			QuestState questState = _dailyStateRef.Get(user);
			if (questState == null)
				throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing,
					"Quest not found or not in progress");

			Quest quest = user.Quests[questState.QuestId];

			if (questState.StateId != QuestStateId.InProgress || quest.CategoryId != QuestCategoryId.Daily)
				throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing,
					"Quest not found or not in progress");

			// Resources are checked here only when no black market item is used.
			if (input.BlackMarketItemId == null && !user.Resources.IsEnough(input.Price))
				throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought resources");
		}

		protected override void PreEdit(UserEditContext user, Input input)
		{
			QuestState dailyState = _dailyStateRef.Get(user);
			// A null deadline makes PreEdit throw before anything changes, so the saved deadline
			// is always a real value.
			if (dailyState.TimeDeadline == null)
				throw new InvalidOperationException("deadline must be not null");

			_prevFinishTime = dailyState.TimeDeadline.Value;

			if (input.BlackMarketItemId != null)
			{
				// With a deadline of 12:00 and a 3600-second boost the new deadline is 11:00. If
				// the current time is 11:00 or later, the deadline is not moved and the
				// notification is only cancelled.
				var finishTime = dailyState.TimeDeadline.Value.AddSeconds(-Item.BoostData.TimeSeconds);
				if (finishTime > user.Normalization.Time)
				{
					dailyState.TimeDeadline = finishTime;
					AppModel.LocalNotifications.ScheduleDailyQuest(dailyState.QuestId, finishTime);
				}
				else
				{
					AppModel.LocalNotifications.CancelDailyQuest(dailyState.QuestId);	
				}
			}
			else
			{
				AppModel.LocalNotifications.CancelDailyQuest(dailyState.QuestId);
			}

			base.PreEdit(user, input);
		}

		protected override bool Undo(UserEditContext user, Input input)
		{
			QuestState dailyState = _dailyStateRef.Get(user);
			if (dailyState.TimeDeadline == null)
				throw new InvalidOperationException("deadline must be not null");

			if (input.BlackMarketItemId != null)
			{
				// Only the item path can have changed the deadline, so only it restores it; both
				// paths reschedule because both may have cancelled the notification.
				dailyState.TimeDeadline = _prevFinishTime;
				AppModel.LocalNotifications.ScheduleDailyQuest(dailyState.QuestId, _prevFinishTime);
				return base.Undo(user, input);
			}
			else
			{
				AppModel.LocalNotifications.ScheduleDailyQuest(dailyState.QuestId, _prevFinishTime);
				return base.Undo(user, input);
			}
		}
	}
}
