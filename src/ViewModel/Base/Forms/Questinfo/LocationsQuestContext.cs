namespace Assets.ViewModel.Base.Forms.Questinfo
{
	using System.Collections.Generic;
	using System.Linq;
	using Assets.Model.Base;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Messages;
	using Assets.Model.Base.Gameplay.Messages.Data;
	using Assets.Model.Base.Gameplay.Quests.Data;
	using Assets.Model.Base.Gameplay.Raids.Data;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Base.Common.Navigation;
	using Assets.ViewModel.Base.Forms.MailForm;
	using Assets.ViewModel.Base.Forms.Quests;
	using Assets.ViewModel.Base.Forms.Radar;

	/// <summary>
	/// Data context of quest buttons. Data class that holds data which has to be drawn on quest buttons. Contains data related with location quest, which has variable parameters.
	/// </summary>
	public class LocationsQuestContext : QuestBaseContext
	{
		/// <summary>
		/// Information about locations, that can be reacheable for quest purpose. Relates to particular level. 
		/// Holds data that is required to display such info like distance and direction on the map.
		/// </summary>
		public readonly Collection<RaidLocationContext> QuestRaidLocation = new Collection<RaidLocationContext>();

		/// <summary>
		/// Data that are required to perform opening data. When player has not achieved him. 
		/// Informs about eagle nest button action and when player has no locations that could have been found.
		/// </summary>
		public readonly StringProperty ButtonText = new StringProperty();

		public LocationsQuestContext()
		{
		}
		
		public void Set(UserReadContext user, int locationLevel, UserRef<QuestState> questState, Quest quest)
		{
			this.BaseSet(questState, quest, false);
			this.ShowQuestActions.Set(false);

			QuestState state = this.CurrentQuestState.Get(user);

			// Only the first completion's raid data is read, and a level of -1 skips the location
			// list.
			if (state.StateId != QuestStateId.Completed && user.Raids != null && user.Raids.Locations != null && state.Completions[0].RaidLocation.MaxDemandedWonLocationLevel != -1)
			{
				// Closed locations and those of other levels are left out of the list.
				IEnumerable<RaidLocation> filteredRaidLocations = user.Raids.Locations.Where(r => r.Level == locationLevel && !r.Closed);
				this.QuestRaidLocation.Set(filteredRaidLocations, l =>
				{
					RaidLocationContext context = new RaidLocationContext();
					return context.Set(user, l);
				});
			}

			// The button text depends on completion and on whether any reachable location was
			// found.
			this.ButtonText.Set(QuestsHelper.GetLocationQuestButtonText(state.StateId == QuestStateId.Completed, this.QuestRaidLocation != null && this.QuestRaidLocation.Count > 0));
		}

		protected override void Subscribe(UserReadContext user)
		{
			// Base subscriptions are not called here, so only quest state changes refresh this
			// context.
			Subscriber.Enable(user.Quests.QuestStateChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			base.Refresh(user);
			this.CheckForComplition(user, this.CurrentQuestState.Get(user));
		}

		protected override void CheckForComplition(UserReadContext user, QuestState questState)
		{
			base.CheckForComplition(user, questState);
			if (questState == null || questState.StateId != QuestStateId.Completed)
			{
				return;
			}

			this.Completed.Set(!user.Quests.IsFailed(questState));
			this.DescriptionText.Set((string)this.CurrentQuest.OutroText);
		}
		
		public void OnClick()
		{
			// A completed quest opens its battle report; an open quest with no reachable locations
			// opens the map's location tab, and one with locations does nothing.
			if (this.Completed)
			{
				this.OpenReport();
				return;
			}

			if (this.QuestRaidLocation == null || this.QuestRaidLocation.Count == 0)
			{
				OpenEagleNest();
			}
		}

		private void OpenReport()
		{
			// Stays null when no military report matches a location of the demanded level.
			long? reportId = null;
			using (var user = AppModel.ReadUser())
			{
				int level = this.CurrentQuestState.Get(user).Completions[0].RaidLocation.MaxDemandedWonLocationLevel;
				foreach (RaidLocation location in user.Raids.Locations.Where(r => r.Level == level))
				{
					// Reports are matched by the battle's sector user id against the location id,
					// and the first match wins.
					Message report = user.Messages.Repository.GetReports(AdviserTypeId.Military).Where(m => m.Body.BattleResult != null).FirstOrDefault(r => r.Body.BattleResult.SectorUserId == location.Id);
					if (report == null)
					{
						continue;
					}

					reportId = report.Header.Id;
					break;
				}
            }


			if (reportId != null)
			{
				AppViewModel.Forms.Open(FormType.MailForm, new BattleResultContext.State { MessageId = (long)reportId });
			}
			else
			{
				// Without a matching report the military reports tab of the mail form opens
				// instead.
				AppViewModel.Forms.Open(FormType.MailForm, new MailBaseContext.State(MailBaseContext.Tab.MilitaryReports));
			}
		}

		private static void OpenEagleNest()
		{
			AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State { TabToOpen = RadarContext.Tab.RaidLocations});
		}
	}
}
