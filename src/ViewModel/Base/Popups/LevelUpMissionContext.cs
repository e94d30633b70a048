/*
 * Fills a popup about one story-map level from a State that holds the map item's state, the level
 * number and an optional location name. Set picks one of three layouts from the item state. An
 * opened level shows its open raid locations and the current quest reward. An unavailable level
 * explains why it is locked, and a closed level shows only a closed-location message. Each branch
 * opens a user read context through AppModel.ReadUserOrUseCurrent and disposes it before
 * returning. The branches set different subsets of the visibility flags, so any flag a branch
 * skips keeps its value from an earlier Set.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.Radar;

namespace Assets.ViewModel.Base.Popups
{
    public class LevelUpMissionContext : PopupContext<LevelUpMissionContext.State>
    {
        public readonly RaidLocationContext Attacking = new RaidLocationContext();
        public readonly RaidLocationContext Defensive = new RaidLocationContext();
	    public readonly StringProperty Title = new StringProperty();
	    public readonly StringProperty Description1 = new StringProperty();
	    public readonly StringProperty Description2 = new StringProperty();
        public readonly StringProperty RequiredLocationName = new StringProperty();
	    public readonly StringProperty Description3 = new StringProperty();
	    public readonly StringProperty TakePreviousTrophyDescription = new StringProperty();

	    public readonly BoolProperty ShowLocs = new BoolProperty();
	    public readonly BoolProperty ShowAttacking = new BoolProperty();
	    public readonly BoolProperty ShowDefensive = new BoolProperty();
        public readonly BoolProperty ShowDescription1 = new BoolProperty();
        public readonly BoolProperty ShowDescription2 = new BoolProperty();
        public readonly BoolProperty ShowDescription3 = new BoolProperty();
	    public readonly BoolProperty ShowTrophies = new BoolProperty();
	    public readonly BoolProperty ShowUnknowTrophies = new BoolProperty();
	    public readonly BoolProperty ShowPossibleTrophies = new BoolProperty();
	    public readonly BoolProperty ShowTakePreviousTrophyDescription = new BoolProperty();

	    public readonly Collection<Controls.TrophyItems.TrophyItemRegularContext> QuestReward = new Collection<Controls.TrophyItems.TrophyItemRegularContext>();

	    public readonly IntProperty ItemStateId = new IntProperty();

	    /// <summary>
	    /// Input given when the popup opens; Set reads it through CurrentState.
	    /// </summary>
	    public class State
	    {
		    public StoryMapItemContext.MapItemState ItemState;
		    public int Level;
            public string StoryRaidLocationName;
	    }

        public LevelUpMissionContext()
        {
        }

        protected override void Set()
        {
            var localizer = Localizer.Instance;
            // The location name wins when present; with a null name and Level 5, the title is the
            // level text key localized with 5.
            Title.Set(CurrentState.StoryRaidLocationName ?? Localizer.Instance.Localize("popup-levelUpMission-levelText", CurrentState.Level));
            // The enum is exposed as its integer value so the view can bind to it.
            ItemStateId.Set((int)CurrentState.ItemState);
            switch (CurrentState.ItemState)
            {
                case StoryMapItemContext.MapItemState.Opened:
                    Description1.Set(localizer.Localize("popup-levelUpMission-description"));
                    Description3.Set(localizer.Localize("popup-storyMission-openedMission-rewardDescription"));
                    ShowDescription1.Set(true);
                    // The opened branch never sets ShowLocs itself; SetOpenedMissionInfo sets it,
                    // along with ShowAttacking and ShowDefensive.
                    SetOpenedMissionInfo();
                    ShowDescription2.Set(false);
                    ShowDescription3.Set(true);
                    ShowTrophies.Set(true);
                    ShowPossibleTrophies.Set(true);
                    ShowUnknowTrophies.Set(false);
                    // Either fills QuestReward or, when no raid-location quest state exists, shows
                    // the take-previous-reward hint instead.
                    SetCurrentTrophies();
                    break;
                case StoryMapItemContext.MapItemState.Unavailable:
                    // The user context lives only while the locked-level description is built.
                    using (var user = AppModel.ReadUserOrUseCurrent())
                        Description2.Set(GetDescription(user, CurrentState.Level));
                    Description3.Set(localizer.Localize("popup-storyMission-unvailableMission-rewardDescription"));
		            ShowDescription1.Set(false);
		            ShowDescription2.Set(true);
		            ShowTrophies.Set(true);
                    ShowDescription3.Set(true);
		            ShowPossibleTrophies.Set(true);
		            ShowUnknowTrophies.Set(true);
                    ShowLocs.Set(false);
                    break;
                case StoryMapItemContext.MapItemState.Closed:
                    Description1.Set(localizer.Localize("popup-closedLocation-description", CurrentState.Level));
                    ShowDescription1.Set(true);
                    ShowDescription2.Set(false);
                    ShowDescription3.Set(false);
                    ShowTrophies.Set(false);
                    ShowPossibleTrophies.Set(false);
                    // This state leaves ShowUnknowTrophies, ShowAttacking, ShowDefensive and
                    // ShowTakePreviousTrophyDescription untouched.
                    ShowLocs.Set(false);
                    break;
            }
        }

        /// <summary>
        /// Chooses the locked-level message. With level 1 and no MapPos, the user-not-on-map text
        /// is used. With level 7 and MaxWonLevel 3, the next level is 4, so the generic text is
        /// used with 6. With level 4 and MaxWonLevel 3, this is the next level, so
        /// IsLocationsLimitExceeded picks the daily-limit text when true and the destroy-all-raids
        /// text when false.
        /// </summary>
        private static string GetDescription(UserReadContext user, int level)
        {
            var lastWonLevel = level - 1;
            if (user.MapPos == null && lastWonLevel == 0)
                return Localizer.Instance.Localize("popup-lockedStoryLocation-userNotOnMap");
            if (level != user.Raids.MaxWonLevel + 1)
                return Localizer.Instance.Localize("popup-lockedStoryLocation-description", lastWonLevel);
            return Localizer.Instance.Localize(user.Raids.IsLocationsLimitExceeded
                ? "popup-lockedStoryLocation-dailyLocationsLimitReached"
                : "popup-lockedStoryLocation-destroyAllRaids");
        }

        /// <summary>
        /// Rebuilds QuestReward from the user's raid-location quest state. With no state, the
        /// collection is set to null and the hint is shown. Otherwise the quest is looked up by the
        /// state's QuestId, its bonuses come from GetBonuses, and TrophiesHelper turns them into
        /// trophy contexts that are copied in.
        /// </summary>
        private void SetCurrentTrophies()
	    {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var raidLocationQuestState = user.Quests.GetRaidLocactionState();
                if (raidLocationQuestState == null)
                {
                    QuestReward.Set(null);
                    TakePreviousTrophyDescription.SetLocalizedValue("popup-storyMission-takePreviousReward");
                    ShowTakePreviousTrophyDescription.Set(true);
                    return;
                }
                ShowTakePreviousTrophyDescription.Set(false);
                var modifiedBonuses = user.Quests.GetBonuses(user.Quests[raidLocationQuestState.QuestId], raidLocationQuestState);
                CollectionUtils.Set(QuestReward, user, TrophiesHelper.GetTrophyItemContexts(user, modifiedBonuses));
            }
        }

        /// <summary>
        /// Picks at most one attacking and one defensive location among the user's raid locations
        /// at CurrentState.Level that are not closed. Any kind other than Attacking counts as
        /// defensive.
        /// </summary>
        private void SetOpenedMissionInfo()
        {
            Model.Base.Gameplay.Raids.Data.RaidLocation attackingLoc = null;
            Model.Base.Gameplay.Raids.Data.RaidLocation defensiveLoc = null;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                foreach (var raid in user.Raids.Locations.Where(raid => raid.Level == CurrentState.Level && !raid.Closed))
                {
                    if (raid.KindId == Model.Base.Gameplay.Raids.Data.RaidLocationKindId.Attacking) attackingLoc = raid;
                    else defensiveLoc = raid;

                    // A later match of the same kind overwrites the earlier one until both slots
                    // are filled, and then the scan stops.
                    if (defensiveLoc != null && attackingLoc != null)
                        break;
                }

                ShowAttacking.Set(attackingLoc != null);
                // The context is filled only when a location was found, so Set never receives a
                // null location.
                if (ShowAttacking)
                    Attacking.Set(user, attackingLoc);

                ShowDefensive.Set(defensiveLoc != null);
                if (ShowDefensive)
                    Defensive.Set(user, defensiveLoc);

                // Shows the locations area when at least one side was found.
                ShowLocs.Set(attackingLoc != null || defensiveLoc != null);
            }
        }
    }
}
