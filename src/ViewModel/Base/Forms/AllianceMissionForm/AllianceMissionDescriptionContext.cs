/*
 * Shows the description tab of an alliance mission: a countdown to its end, a title and intro
 * text, a banner, and either the step progress for an unfinished mission or reward chests for a
 * completed one. Refresh reads the mission by the id from SetMissionId and stores its end time.
 * RefreshOnNormalized then updates Duration on each normalization update until the time runs out.
 * At that point it stops listening and marks the context dirty, so Refresh recomputes the timer
 * flag and title.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using static Assets.Model.Base.Gameplay.Static.StaticData;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Common;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Forms.MyItems;

namespace Assets.ViewModel.Base.Forms.AllianceMissionForm
{
	public class AllianceMissionDescriptionContext : RefreshableContext
	{
		private long _missionId;
		/// <summary>
		/// This is the end time used by RefreshOnNormalized, and it stays null until Refresh finds
		/// the mission.
		/// </summary>
		private DateTime? _activeMissionTimeTo;

        public readonly BoolProperty ShowTimer = new BoolProperty();
		public readonly BoolProperty HasReward = new BoolProperty();
		public readonly BoolProperty MissionCompleted = new BoolProperty();
        public readonly StringProperty Duration = new StringProperty();
        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty TextTitle = new StringProperty();
        public readonly StringProperty BannerUrl = new StringProperty();
        public readonly AllianceMissionProgressContext Progress = new AllianceMissionProgressContext();
        public readonly Collection<AllianceMissionChestContext> RewardsList = new Collection<AllianceMissionChestContext>();

		public void SetMissionId(long id)
		{
			_missionId = id;
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.EnableOnNormalized(user);
		}

		protected override void Refresh(UserReadContext user)
		{
            var mission = user.Alliance.Missions.GetAllianceMission(_missionId);

            // An unknown mission id leaves every property as it was.
            if (mission == null)
                return;

			_activeMissionTimeTo = mission.DateTo;

            var isAccomplished = mission.MissionState == AllianceMissionState.Completed;

			MissionCompleted.Set(isAccomplished);
			// ShowTimer reads MissionCompleted after it is set above, and SetTitleText depends on
			// both flags, so these three steps must stay in this order.
			ShowTimer.Set(!string.IsNullOrEmpty(GetMissionTime(user, mission.DateTo)) && !MissionCompleted.Value);

			SetTitleText();

			if (isAccomplished)
			{
				// A LastCompletedStep of zero means no step was reached, which selects the
				// unsuccessful text and builds no chests.
				HasReward.Set(mission.LastCompletedStep != 0);

				Text.Set(Localizer.Instance.Localize(!HasReward.Value ? "forms-allianceMissionForm-textForUnsuccessfullyCompletedMission" : "forms-allianceMissionForm-textForSuccessfullyCompletedMission"));

				if (HasReward.Value)
				{
					var rewards = new List<AllianceMissionChestContext>();

					// There is one chest per completed step, indexed from 0; for LastCompletedStep
					// 3 the list holds chests 0, 1 and 2. With a null item id each chest receives
					// only its index.
					for(int i = 0; i < mission.LastCompletedStep; i++)
					{
                        var chest = new AllianceMissionChestContext();
						chest.Set(user, i, null, () =>
                            AppViewModel.Forms.Open(FormType.MyItemsForm, null));
                        rewards.Add(chest);
					}

					RewardsList.Set(rewards);
				}

				if(mission.MissionState == AllianceMissionState.Completed)
				{
					new SetUserAllianceMissionStateCmd(user.Alliance.Id, mission.Id).Execute();
				}

				BannerUrl.Set(AllianceMissionsHelper.GetBannerName(AllianceMissionsHelper.GetMissionStats(user, mission.Id)));
			}
			else
			{
				BannerUrl.Set(AllianceMissionsHelper.GetBannerName(mission.StatsType));

				// Steps are looked up by stats type. With no step list, Text and Progress keep
				// their earlier values.
				var stepList = StaticData.Current.AllianceData.MissionStepsByStatsType[(int)mission.StatsType];
				if (stepList == null)
					return;

				SetMissionText(mission.StatsType);
				Progress.Set(stepList, user.Alliance.Missions.GetAllProgress(mission), mission.LastCompletedStep);
			}
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			// Duration is empty once the end time has passed. An end 90 seconds ahead gives a
			// formatted 90-second string, while one 5 seconds behind gives an empty string.
			var duration = !_activeMissionTimeTo.HasValue ? string.Empty : GetMissionTime(user, _activeMissionTimeTo.Value);
            Duration.Set(duration);

		    if (!string.IsNullOrEmpty(duration))
		        return;

		    Subscriber.DisableOnNormalized();
			MarkAsDirty();
		}

		private string GetMissionTime(UserReadContext user, DateTime timeTo)
		{
			var seconds = timeTo - user.Normalization.Time;

			// A remaining time of zero or less yields an empty string, which callers read as no
			// timer.
			return seconds.TotalSeconds <= 0 ? string.Empty : FormatHelper.GetDateTimeString(seconds, DateFormatModes.Full, true, false);
		}

        private void SetTitleText()
		{
			// Completion takes priority over the timer, and a running mission whose time is up
			// gets the still-completing title.
			if (MissionCompleted.Value)
			{
				TextTitle.Set(Localizer.Instance.Localize("forms-allianceMissionForm-missionCompleted"));
			}
			else if (ShowTimer.Value)
			{
				TextTitle.Set(Localizer.Instance.Localize("forms-allianceMissionForm-completionTime"));
			}
			else
			{
				TextTitle.Set(Localizer.Instance.Localize("forms-allianceMissionForm-missionIsCompleting"));
			}
		}

		private void SetMissionText(AllianceMissionStatsType missionType)
		{
			// Stats types not listed here leave Text unchanged.
			switch (missionType)
			{
				case AllianceMissionStatsType.TroopsTrained:
					Text.Set(Localizer.Instance.Localize("forms-allianceMissionForm-introText-trainTroops"));
					break;
				case AllianceMissionStatsType.RaidLocationsCompleted:
					Text.Set(Localizer.Instance.Localize("forms-allianceMissionForm-introText-completeRaidLocations"));
					break;
				case AllianceMissionStatsType.ResourcesRobbed:
					Text.Set(Localizer.Instance.Localize("forms-allianceMissionForm-introText-robberResources"));
					break;
				case AllianceMissionStatsType.DailyQuestsCompleted:
					Text.Set(Localizer.Instance.Localize("forms-allianceMissionForm-introText-completeDailyQuests"));
					break;
				case AllianceMissionStatsType.TroopsKilled:
					Text.Set(Localizer.Instance.Localize("forms-allianceMissionForm-introText-killTroops"));
					break;
				case AllianceMissionStatsType.EmittersCaptured:
					Text.Set(Localizer.Instance.Localize("forms-allianceMissionForm-introText-captureEmitter"));
					break;
			}
		}

		/// <summary>
		/// CloseSync runs first, so the items form opens after this one is closed. The items form
		/// opens on the miscellaneous category, and only when the mission gave a reward.
		/// </summary>
		public void OnComplete()
		{
			AppViewModel.Forms.CloseSync();
            if (HasReward.Value)
            {
				AppViewModel.Forms.Open(FormType.MyItemsForm, new MyItemsBaseContext.State(Categories.MiscItems));
			}
		}

	}
}
