/*
 * Gives read-only queries over the user's raid data stored in UserGameData. Every accessor copes
 * with RaidData being null by returning null, zero or false. The two events are raised by
 * UserRaidData.Update and RaidLocation.Update through the edit context. The derived checks combine
 * user data with static data. IsLocationsLimitExceeded applies the daily cap and the novice
 * allowance, and GetCurrentStory picks the story whose next step should get a location.
 */
using System.Linq;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Model.Base.Gameplay.Raids
{
    public abstract class RaidWrapperReadOnly
    {
        protected UserGameData GameData;
        protected UserWrapper User;

        /// <summary>
        /// Enqueued when the location list as a whole is merged.
        /// </summary>
        public UserEvent LocationsChanged = new UserEvent("Raids.LocationsChanged");
        /// <summary>
        /// Enqueued with the location itself when Closed, Attacked, Strength or ALost changes.
        /// </summary>
        public UserEvent<RaidLocation> LocationChanged = new UserEvent<RaidLocation>("Raids.LocationChanged");

        protected RaidWrapperReadOnly(User user, UserWrapper userWrapper)
        {
            GameData = UpdatableUtils.MustBeUpdatable(user.GameData);
            User = userWrapper;
        }

        /// <summary>
        /// Linear search by id; null when the id or the data is missing.
        /// </summary>
        public RaidLocation this[long raidLocationId]
        {
            get { return Locations == null ? null : Locations.FirstOrDefault(l => l.Id == raidLocationId); }
        }

        public UserRaidStoryData StoryData
        {
            get { return GameData.RaidData == null ? null : GameData.RaidData.StoryData; }
        }

        public System.Collections.Generic.IEnumerable<RaidLocation> Locations
        {
            get { return GameData.RaidData == null ? null : GameData.RaidData.Locations; }
        }

        public int MaxWonLevel
        {
            get { return GameData.RaidData != null ? GameData.RaidData.MaxWonLevel : 0; }
        }

        public int TodayBonusRefreshesCount
        {
            get { return GameData.RaidData != null ? GameData.RaidData.TodayBonusRefreshesCount : 0; }
        }

        /// <summary>
        /// Example with MaxNewLocationsPerRefresh 10: a protected novice with 30 start locations
        /// gets false, since 30 &lt; 50. Otherwise, with 10 added today, 0 are left, so the result
        /// is true. A refresh on an earlier date resets the count used to 0.
        /// </summary>
        public bool IsLocationsLimitExceeded
        {
            get
            {
                bool protection = User.Experience.IsUserUnderNoviceProtection();
                if (GameData.RaidData == null)
                    return false;

                int maxCount = StaticData.Current.MaxNewLocationsPerRefresh;

                int noviceProtectionMaxCount = maxCount*5;
                int startCount = GameData.RaidData.StartAddedLocations;

                if (protection && startCount < noviceProtectionMaxCount)
                    return false;

                System.DateTime now = GameData.NormalizationTime;

                // A stale day resets the count here without writing back; the stored counter is
                // left unchanged.
                int added = GameData.RaidData.LastRefreshTime.Date != now.Date ? 0 : GameData.RaidData.TodayAddedLocations;

                int left = maxCount - added;

                return left <= 0;
            }
        }

        /// <summary>
        /// Counts only open locations that are not story locations.
        /// </summary>
        public int GetActiveRaidLocationsCount()
        {
            if (GameData.RaidData == null || GameData.RaidData.Locations == null || GameData.RaidData.Locations.Count == 0)
                return 0;

            return GameData.RaidData.Locations.Count(l => !l.Closed && l.StoryInfo == null);
        }

        /// <summary>
        /// Returns null rather than an empty sequence when there are no locations, and callers must
        /// check for it. The result is lazy, so the feature flag is read when the query is built
        /// and not while enumerating.
        /// </summary>
        public System.Collections.Generic.IEnumerable<RaidLocation> FilterLocations(MapRectStruct rect)
        {
            if (GameData.RaidData == null || GameData.RaidData.Locations == null || GameData.RaidData.Locations.Count == 0)
                return null;

            var locations = GameData.RaidData.Locations.Where(l => rect.Contains(new MapPosStruct(l.MapPos)));

            if (!AppModel.Settings.Features.StoryRaidsEnabled)
                locations = locations.Where(l => l.StoryInfo == null);

            return locations;
        }

        /// <summary>
        /// Gives 0 both when there is no story data and when the story has no entry. It expects
        /// StoryInfoById to be non-null whenever StoryData is.
        /// </summary>
        public int GetCompletedStep(int storyId)
        {
            if (StoryData == null)
                return 0;

            UserStoryInfo value;
            return StoryData.StoryInfoById.TryGetValue(storyId, out value) ? value.CompletedStep : 0;
        }

        /// <summary>
        /// Returns the first story, in static-data order, that has started, is unfinished, has its
        /// next step unlocked and has no location yet for that step. Example: MaxWonLevel 4 and the
        /// next step's StartLevel 5 gives 4 + 1 &lt; 5 as false, so the step is unlocked.
        /// </summary>
        public RaidLocationStoryType GetCurrentStory()
        {
            if (GameData.RaidData == null)
                return null;

            int maxWonLevel = GameData.RaidData.MaxWonLevel;

            foreach (RaidLocationStoryType storyType in StaticData.Current.RaidLocationStoryTypes)
            {
                System.Collections.Generic.List<RaidLocationStoryTypeStep> steps = storyType.Steps;

                if (steps.Count == 0 || maxWonLevel + 1 < steps[0].StartLevel)
                    continue;

                int lastStepId = GetCompletedStep(storyType.StoryId);
                // A story counts as finished only when the completed id equals the last step's id.
                if (lastStepId == steps.Last().StepId)
                    continue;

                RaidLocationStoryTypeStep nextStep = storyType.GetNextStep(lastStepId);
                if (nextStep != null && maxWonLevel + 1 < nextStep.StartLevel)
                    continue;

                // This skips a story whose next step already has a location, so each step gets one
                // location at a time.
                if (GameData.RaidData.Locations.Any(l => l.StoryInfo != null && l.StoryInfo.StoryId == storyType.StoryId && l.StoryInfo.StepId == nextStep.StepId))
                    continue;

                return storyType;
            }

            return null;
        }
    }

    /// <summary>
    /// Adds only a constructor; all behaviour comes from the read-only base.
    /// </summary>
    public class RaidWrapper : RaidWrapperReadOnly
    {
        public RaidWrapper(User user, UserWrapper userWrapper)
            : base(user, userWrapper)
        {
        }
    }
}
