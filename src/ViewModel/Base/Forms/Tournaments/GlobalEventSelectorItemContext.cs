/*
 * View model for one global event entry, shown either as a sector button or as a list item. Set
 * copies a few values from a Params struct and records the usage type. Click later uses that usage
 * type to choose between opening the tournament selector form and the overridable list-item
 * action. Subscribe ties the context to quests started on the global events mission tab.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Quests.Events;
using Assets.Model.Base.Gameplay.Quests.Manager;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
	public class GlobalEventSelectorItemContext : RefreshableContext
	{
		public Action OnDurationFinish;

		public readonly StringProperty DeadlineTimeText = new StringProperty();

		public readonly StringProperty Duration = new StringProperty();

		public readonly StringProperty Name = new StringProperty();

		public readonly StringProperty IconUrl = new StringProperty();

		public readonly StringProperty ButtonText = new StringProperty();

		public readonly StringProperty QuestStateText = new StringProperty();

		public readonly StringProperty ComplexityValue = new StringProperty();

		public readonly IntProperty EventTypeId = new IntProperty();

		public readonly IntProperty IconIndex = new IntProperty();

		public readonly IntProperty CollectedPoints = new IntProperty();

		public readonly IntProperty TypeId = new IntProperty();

		public readonly IntProperty StateId = new IntProperty();

		public readonly IntProperty Amount = new IntProperty();

		public readonly IntProperty CompletedGlobalEventsCount = new IntProperty();

		public readonly IntProperty ComplexityIndex = new IntProperty();

		public readonly DoubleProperty TournamentMultiplierValue = new DoubleProperty();

		public readonly BoolProperty RewardExistance = new BoolProperty();

		public readonly BoolProperty ShowIcon = new BoolProperty();

		public readonly BoolProperty IsActive = new BoolProperty();

		/// <summary>
		/// Defaults to SectorButton, the enum's zero value, so a context clicked before Set opens
		/// the tournament selector form.
		/// </summary>
		protected GlobalEventSelectorItemContext.UsageType TypeOfUsage;

		protected Common.Misc.GlobalEventsHelper.EventType TypeOfEvent;

		public GlobalEventSelectorItemContext()
		{
		}

		/// <summary>
		/// This base version reads only the completed count, amount, event type and usage type from
		/// Params. The state, discount and alliance mission id are not read here.
		/// </summary>
		public virtual void Set(UserReadContext user, GlobalEventSelectorItemContext.Params data)
		{
			this.CompletedGlobalEventsCount.Set(data.CompletedGlobalEventsCount);
			this.Amount.Set(data.Amount);
			this.EventTypeId.Set((int)data.EventType);
			this.TypeOfUsage = data.UsageType;
		}

		protected override void Subscribe(UserReadContext user)
		{
			// Listens only for quest starts that match the normalized started mask of the global
			// events tab.
			base.Subscriber.EnableOnNormalized<Quest>(user.Quests.QuestStarted, QuestManager.EventMask.Normalized_Started(MissionTab.GlobalEvents), null);
		}

		/// <summary>
		/// Empty here; derived contexts can override it to react to list-item clicks.
		/// </summary>
		protected virtual void ClickListItem()
		{
		}

		public void Click()
		{
			GlobalEventSelectorItemContext.UsageType typeOfUsage = this.TypeOfUsage;
			// Any usage value other than the two known ones turns the click into a no-op.
			if (typeOfUsage != GlobalEventSelectorItemContext.UsageType.SectorButton)
			{
				if (typeOfUsage != GlobalEventSelectorItemContext.UsageType.ListItem)
				{
					return;
				}
				this.ClickListItem();
			}
			else
			{
				AppViewModel.Forms.Open(FormType.TournamentSelectorForm, null);
			}
		}

		public struct Params
		{
			public QuestState State;

			public Discount Discount;

			public long AllianceMissionId;

			public GlobalEventSelectorItemContext.UsageType UsageType;

			public Common.Misc.GlobalEventsHelper.EventType EventType;

			public int Amount;

			public int CompletedGlobalEventsCount;
		}

		public enum UsageType
		{
			SectorButton,
			ListItem
		}
	}
}
