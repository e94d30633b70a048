/*
 * Maps alliance mission stat types to banner bundle names and finds missions on a user's alliance.
 * GetBannerPreviewName builds on GetBannerName, so both throw for any stat type missing from the
 * lookup table. The mission lookups read the user's alliance mission list and throw or return null
 * when nothing matches. It also holds the keys for the mission form's sort labels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Assets.Model.Base.Gameplay.Alliances.Data;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class AllianceMissionsHelper
    {
        #region Constants and Fields

        private const string PreviewBannerPostfix = "Preview";

        /// <summary>
        /// Keys are the enum values cast to int, and only these six stat types have a banner.
        /// </summary>
        private static readonly Dictionary<int, string> BundlesByMissionType = new Dictionary
            <int, string>
                {
                    {(int) AllianceMissionStatsType.DailyQuestsCompleted, "AllianceMissionDailyQuests"},
                    {(int) AllianceMissionStatsType.EmittersCaptured, "AllianceMissionEmittersCaptured"},
                    {(int) AllianceMissionStatsType.RaidLocationsCompleted, "AllianceMissionRaids"},
                    {(int) AllianceMissionStatsType.ResourcesRobbed, "AllianceMissionResourceRobber"},
                    {(int) AllianceMissionStatsType.TroopsKilled, "AllianceMissionTroopsKilled"},
                    {(int) AllianceMissionStatsType.TroopsTrained, "AllianceMissionTroopsTraining"}
                };

        /// <summary>
        /// Label keys for the mission form's sort options, by point, rank, level and name.
        /// </summary>
        public static readonly string[] SortingListStrings = new[]
                                                                 {
                                                                     "forms-allianceMissionForm-sort-byPoint",
                                                                     "forms-allianceMissionForm-sort-byRank",
                                                                     "forms-allianceMissionForm-sort-byLevel",
                                                                     "forms-allianceMissionForm-sort-byName",
                                                                 };

        #endregion

        #region Public Methods

        public static string GetBannerName(AllianceMissionStatsType statsType)
        {
            string bundlePath;
            // An unlisted stat type throws here rather than returning null, so every caller gets a
            // usable bundle name or an exception.
            if (!BundlesByMissionType.TryGetValue((int) statsType, out bundlePath))
            {
                throw new InvalidEnumArgumentException("Invalid AllianceMissionStatsType");
            }

            return bundlePath;
        }

        public static string GetBannerPreviewName(AllianceMissionStatsType statsType)
        {
            // For example, TroopsKilled gives "AllianceMissionTroopsKilledPreview".
            return GetBannerName(statsType) + PreviewBannerPostfix;
        }

        public static AllianceMissionStatsType GetMissionStats(Model.Base.Gameplay.UserReadContext user, long missionId)
        {
            var mission = user.Alliance.Missions.GetAllianceMission(missionId);
            // An unknown mission id is treated as an error instead of falling back to a default
            // stat type.
            if (mission == null)
            {
                throw new ArgumentNullException("GetMissionStats. There is no alliance mission with id=" + missionId);
            }
            return mission.StatsType;
        }

        public static AllianceMission GetCompletedAllianceMission(Model.Base.Gameplay.UserReadContext user)
        {
            // Takes the last completed mission in the order GetAllianceMissions returns them, or
            // null when none is completed.
            return user.Alliance.Missions.GetAllianceMissions().LastOrDefault(
                m => m.MissionState == AllianceMissionState.Completed);
        }

        #endregion
    }
}
