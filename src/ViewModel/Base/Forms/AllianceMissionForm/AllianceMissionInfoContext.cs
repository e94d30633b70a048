/*
 * Builds the mission info tab: a description and action-button text chosen by the mission's stats
 * type, one bonus row per mission step with its threshold, chest and earned flag, and the overall
 * progress bar. Refresh reads the mission set through SetMissionId and the step thresholds from
 * static alliance data. OnClickFirstButton later uses the stats type saved there to open the form
 * or map where that kind of progress is made.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.MyItems;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Forms.DailyQuests;
using Assets.ViewModel.Base.Forms.Radar;
using Assets.Model.Base.Common.Localization;

namespace Assets.ViewModel.Base.Forms.AllianceMissionForm
{
	public class AllianceMissionInfoContext : RefreshableContext
	{
		/// <summary>
		/// Refresh saves this for OnClickFirstButton; until Refresh finds a mission it holds the
		/// enum's default.
		/// </summary>
		private AllianceMissionStatsType _missionType;
		private long _missionId;

		public readonly BoolProperty ShowBottomInfo = new BoolProperty();
        public readonly StringProperty MissionText = new StringProperty();
		public readonly StringProperty BottomButtonText = new StringProperty();
		public readonly AllianceMissionProgressContext Progress = new AllianceMissionProgressContext();
        public readonly Collection<AllianceMissionBonusItemContext> StepBonusesList = new Collection<AllianceMissionBonusItemContext>();

		public void SetMissionId(long id)
		{
			_missionId = id;
		}

        protected override void Refresh(UserReadContext user)
        {
            var mission = user.Alliance.Missions.GetAllianceMission(_missionId);

            if (mission == null)
                return;

            var stepList = StaticData.Current.AllianceData.MissionStepsByStatsType[(int)mission.StatsType];

            if (stepList == null)
                return;

            var itemSet = new List<AllianceMissionBonusItemContext>();

            _missionType = mission.StatsType;

            SetMissionText(mission.StatsType);
			SetButtonsText(mission.StatsType);

            // ShowBottomInfo is written only for daily-quest missions, and is true when the user
            // has no daily quest data. For other types it keeps its previous value.
            if (mission.StatsType == AllianceMissionStatsType.DailyQuestsCompleted)
            {
                ShowBottomInfo.Set(user.Quests.DailyQuestData == null);
            }

            // stepList and MissionItemIdByStep are both indexed by step, so the item table needs
            // at least as many entries as there are steps.
            for (int i = 0; i < stepList.Count; i++)
            {
                var bonusItem = new AllianceMissionBonusItemContext();
                var itemId = (BlackMarketItemId)StaticData.Current.AllianceData.MissionItemIdByStep[i];
                // A step counts as earned when its threshold is no higher than the last completed
                // step's threshold. For thresholds 100, 250 and 500 with LastCompletedStep 2, the
                // reference is 250, so steps 0 and 1 are earned and step 2 is not. A
                // LastCompletedStep of 0 marks none.
                bonusItem.Set(user, mission.LastCompletedStep == 0 ? false : (stepList[mission.LastCompletedStep - 1] >= stepList[i]), stepList[i], itemId, i, i == stepList.Count - 1);
                itemSet.Add(bonusItem);
            }

			// The list is replaced with new row contexts on every Refresh.
			StepBonusesList.Set(itemSet);
			Progress.Set(stepList, user.Alliance.Missions.GetAllProgress(mission), mission.LastCompletedStep);
        }

		private void SetMissionText(AllianceMissionStatsType missionType)
		{
			switch (missionType)
			{
				case AllianceMissionStatsType.TroopsTrained:
					MissionText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-descriptionText-trainTroops"));
					break;
				case AllianceMissionStatsType.RaidLocationsCompleted:
					MissionText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-descriptionText-completeRaidLocations"));
					break;
				case AllianceMissionStatsType.ResourcesRobbed:
					MissionText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-descriptionText-robberResources"));
					break;
				case AllianceMissionStatsType.DailyQuestsCompleted:
					MissionText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-descriptionText-completeDailyQuests"));
					break;
				case AllianceMissionStatsType.TroopsKilled:
					MissionText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-descriptionText-killTroops"));
					break;
				case AllianceMissionStatsType.EmittersCaptured:
					MissionText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-descriptionText-captureEmitter"));
					break;
			}
		}

		private void SetButtonsText(AllianceMissionStatsType statsType)
		{
			// The map, radar, unit shop and daily quest texts match the actions in
			// OnClickFirstButton, and unlisted types leave the text unchanged.
			switch (statsType)
			{
				case AllianceMissionStatsType.TroopsTrained:
					BottomButtonText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-goToUnitShopButtonTitle"));
					break;
				case AllianceMissionStatsType.ResourcesRobbed:
				case AllianceMissionStatsType.TroopsKilled:
				case AllianceMissionStatsType.EmittersCaptured:
					BottomButtonText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-goToMapButtonTitle"));
					break;
				case AllianceMissionStatsType.RaidLocationsCompleted:
					BottomButtonText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-goToRadarButtonTitle"));
					break;
                case AllianceMissionStatsType.DailyQuestsCompleted:
                    BottomButtonText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-goToDailyQuestsButtonTitle"));
                    break;
			}
		}

		/// <summary>
		/// Map-based missions close the current form before switching the main scene to the map.
		/// The other types open another form, with a state that preselects the raid locations tab
		/// or daily quests.
		/// </summary>
		public void OnClickFirstButton()
		{
			switch (_missionType)
			{
				case AllianceMissionStatsType.TroopsTrained:
					AppViewModel.Forms.Open(FormType.UnitShopForm, null);
					break;
				case AllianceMissionStatsType.ResourcesRobbed:
				case AllianceMissionStatsType.TroopsKilled:
				case AllianceMissionStatsType.EmittersCaptured:
					AppViewModel.Forms.Close();
					AppViewModel.MainScene.OpenMap();
					break;
				case AllianceMissionStatsType.RaidLocationsCompleted:
					AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.RaidLocations));
					break;
				case AllianceMissionStatsType.DailyQuestsCompleted:
					AppViewModel.Forms.Open(FormType.DailyQuestsForm, new DailyQuestsContext.State()
					{
					    Type = Model.Base.Gameplay.Quests.Data.DailyQuestKind.Daily,                        
					});
					break;
			}
		}

	}
}
