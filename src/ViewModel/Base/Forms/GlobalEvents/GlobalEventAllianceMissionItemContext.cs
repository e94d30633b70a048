/*
 * Shows one alliance mission as an entry in the global events list. Set stores the mission id and
 * SetInfo fills banner, title, collected points, reward flag, timer, state text and active flag
 * from the user's alliance data. Subscribe adds the alliance mission change events to the base
 * subscriptions, and Refresh rebuilds everything from the stored id. RefreshOnNormalized updates
 * only the timer on each tick and switches the ticks off once the countdown text is empty.
 * Clicking opens the alliance mission form for the same id.
 */
using System;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Quests;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.BlackMarket.Hospital;
using Assets.ViewModel.Base.Forms.Quests;
using Assets.ViewModel.Base.Forms.Tournaments;

namespace Assets.ViewModel.Base.Forms.GlobalEvents
{
    public class GlobalEventAllianceMissionItemContext : GlobalEventSelectorItemContext
    {
        /// <summary>
        /// Only the id is kept, so every refresh looks the mission up again; if the lookup returns
        /// null, the fields keep whatever was shown last.
        /// </summary>
        private long _allianceMissionId;

        public override void Set(UserReadContext user, Params data)
        {
            base.Set(user, data);
            _allianceMissionId = data.AllianceMissionId;
            SetInfo(user, _allianceMissionId);
        }

        protected override void Subscribe(UserReadContext user)
        {
            base.Subscribe(user);
            Subscriber.Enable(user.Alliance.Missions.OnMissionChanged);
            Subscriber.Enable(user.Alliance.Missions.OnChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            SetInfo(user, _allianceMissionId);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            AllianceMission allianceMission = user.Alliance.Missions.GetAllianceMission(_allianceMissionId);
            if (allianceMission == null)
                return;

            SetDuration(user, allianceMission);
            // The countdown is empty when the mission is not in progress or GetDurationString
            // returns an empty string; only then are the normalized ticks turned off.
            if (!string.IsNullOrEmpty(Duration.Value))
                return;

            Subscriber.DisableOnNormalized();
        }

        private void SetDuration(UserReadContext user, AllianceMission allianceMission)
        {
            bool isMissionInProgress = allianceMission.MissionState == AllianceMissionState.InProgress;
            // The remaining time is measured from normalized time to DateTo; it is computed even
            // when not in progress and then discarded by the next line.
            string durationString = GlobalEventsHelper.GetDurationString(allianceMission.DateTo - user.Normalization.Time);
            Duration.Set(!isMissionInProgress ? string.Empty : durationString);
            // In the only branch that calls GetTimeDeadlineText, Duration has just been set to the
            // non-empty durationString, so it always receives false here.
            DeadlineTimeText.Set(
                !isMissionInProgress || string.IsNullOrEmpty(durationString)
                    ? string.Empty
                    : TournamentHelper.GetTimeDeadlineText(string.IsNullOrEmpty((string)Duration)));
        }

        private void SetInfo(UserReadContext user, long missionId)
        {
            AllianceMission allianceMission = user.Alliance.Missions.GetAllianceMission(missionId);
            if (allianceMission == null)
                return;

            IconUrl.Set(AllianceMissionsHelper.GetBannerPreviewName(allianceMission.StatsType));
            Name.Set(Localizer.Instance.Localize("forms-allianceMissionForm-formTitle"));
            CollectedPoints.Set((int)user.Alliance.Missions.GetAllProgress(allianceMission));
            // A reward is flagged once at least one mission step has been completed.
            RewardExistance.Set(allianceMission.LastCompletedStep > 0);
            SetDuration(user, allianceMission);
            QuestStateText.Set(GlobalEventsHelper.GetAllianceMissionStateText(allianceMission.MissionState));
            StateId.Set((int)allianceMission.MissionState);
            // Every state except Completed counts as active, including InProgress.
            IsActive.Set(allianceMission.MissionState != AllianceMissionState.Completed);
        }

        protected override void ClickListItem()
        {
            AppViewModel.Forms.Open(FormType.AllianceMissionForm, new Forms.AllianceMissionForm.AllianceMissionContext.State { MissionId = _allianceMissionId});
        }
    }
}
