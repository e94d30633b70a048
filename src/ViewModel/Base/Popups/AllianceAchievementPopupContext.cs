/*
 * Shows one alliance achievement, using static achievement data plus the level and progress value
 * passed in State, and lets the user claim a personal bonus. Refresh looks up the achievement
 * type, then decides which sections are visible: personal reward, progress, current reward and
 * next reward. It then fills the description, progress and reward texts, first from the current
 * level's info and then from the next level's info. GetReward sends the apply-bonus command and
 * shows an overlay while the command runs. On success it calls the state's callback and marks the
 * context dirty.
 */
using System.Linq;
using System.Text;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Embassy.EmbassyItems;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Network.GameServer;
using System;

namespace Assets.ViewModel.Base.Popups
{
    public class AllianceAchievementPopupContext : PopupContextRefreshable<AllianceAchievementPopupContext.State>
    {
        public readonly BoolProperty ShowRewardButton = new BoolProperty();
        public readonly BoolProperty AchivementFullyCompleted = new BoolProperty();
        public readonly BoolProperty ShowProgress = new BoolProperty();
        public readonly BoolProperty ShowCurrentReward = new BoolProperty();
        public readonly BoolProperty ShowNextCommonReward = new BoolProperty();
        public readonly BoolProperty ShowPersonalReward = new BoolProperty();
        public readonly BoolProperty ShowOverlay = new BoolProperty(false);

        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty DescriptionText = new StringProperty();
        public readonly StringProperty LevelText = new StringProperty();
        public readonly StringProperty CommonRewardCurrent = new StringProperty();
        public readonly StringProperty CommonRewardNext = new StringProperty();
        public readonly StringProperty PersonalReward = new StringProperty();
        public readonly StringProperty ProgressTitle = new StringProperty();
        public readonly StringProperty ProgressText = new StringProperty();
        public readonly FloatProperty ProgressValue = new FloatProperty();
        public readonly IntProperty TypeId = new IntProperty();
        public readonly IntProperty Level = new IntProperty();

        public AllianceAchievementPopupContext()
        {
        }

        protected override void Refresh(UserReadContext user)
        {
            // An unknown type id throws instead of showing an empty popup.
            var type = StaticData.Current.AllianceData.AchievementTypes.FirstOrDefault(at => at.TypeId == CurrentState.AchievementTypeId);
            if (type == null)
            {
                throw new InvalidOperationException("Cannot find achievement for typeId = " + CurrentState.AchievementTypeId);
            }

            // The level count is also the top level. With 5 levels, Level 3 shows "3/5", and Level
            // 5 counts as fully completed.
            var levels = type.LevelInfos.Length;
            var currentLavel = CurrentState.Level;
            var achievementTypeId = type.TypeId;
            var achievementValue = CurrentState.Value;

            Title.Set(type.TextName);
            Level.Set(currentLavel);
            TypeId.Set((int) achievementTypeId);
            
            LevelText.Set(string.Format("{0} {1}/{2}", Localizer.Instance.Localize("controls-allianceAchievementPopup-achievementLevel"), currentLavel, levels));
            
            AchivementFullyCompleted.Set(currentLavel == levels);
            // Level 0 has no info of its own, so level 1's info stands in for it.
            var currentLevelInfo = type.GetLevelInfo(currentLavel == 0 ? 1 : currentLavel);

            
            var myBonus = AllianceAchievementHelper.GetActiveBonus(user, achievementTypeId);

            // The personal reward needs both the state's permission and an active bonus. Progress
            // is shown only when there is no personal reward and the achievement is not completed,
            // so the two sections never appear together.
            ShowPersonalReward.Set(CurrentState.UserCanTakeBonus && myBonus != null);
            ShowProgress.Set(!ShowPersonalReward.Value && !AchivementFullyCompleted.Value);

            if (ShowPersonalReward)
            {
                SetPersonalBonuses(myBonus);
            }

            ShowRewardButton.Set(ShowPersonalReward.Value);
            // At level 0 no alliance reward has been earned yet, so the current-reward section
            // stays hidden.
            ShowCurrentReward.Set(currentLavel != 0);
            ShowNextCommonReward.Set(!AchivementFullyCompleted.Value);

            if (ShowCurrentReward)
            {
                SetAllianceBonuses(currentLevelInfo.BonusInfo, true);
            }

            if (!AchivementFullyCompleted)
            {
                // From here on currentLevelInfo means the next level, and the description,
                // progress and final reward call all use it. For example, Level 2 shows level 3's
                // goal.
                currentLevelInfo = type.GetLevelInfo(currentLavel + 1);
                // For Overlords the goal is a localized territory phrase; for all other types it
                // is the plain number formatted with the invariant culture.
                var targetValue = achievementTypeId == AllianceAchievementTypeId.Overlords
                    ? Localizer.Instance.Localize("popups-allianceAchievementsItemDescription-overloadsTerritory", currentLevelInfo.Value) 
                    : currentLevelInfo.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                DescriptionText.Set(string.Format(type.TextGoal, targetValue));
            }
            else
            {
                // This branch runs only when the achievement is completed, so the completed text
                // is formatted with the top level's value.
                DescriptionText.Set(AchivementFullyCompleted.Value
                    ? string.Format(type.TextCompleted, currentLevelInfo.Value)
                    : string.Format(type.TextGoal, currentLevelInfo.Value));
            }

            if (ShowProgress.Value)
            {
                ProgressTitle.Set(string.Format("{0}/{1}", achievementValue, currentLevelInfo.Value));
                // Progress is a fraction of the next level's target: a value of 30 against 120
                // gives 0.25, and a value of 0 gives 0 without dividing.
                ProgressValue.Set(achievementValue != 0 ? (float)achievementValue / currentLevelInfo.Value : 0);
                ProgressText.Set(type.TextProgress.Value);
            }

            // When not completed, this fills the next reward from the next level. When completed,
            // currentLevelInfo is still the top level, so the call writes the current reward again
            // with the same values as the call above.
            SetAllianceBonuses(currentLevelInfo.BonusInfo, !ShowNextCommonReward);
        }

        /// <summary>
        /// Adds one localized line for each positive bonus. The rating factor is scaled by 100, so
        /// 0.05 shows as 5. If no bonus is positive, neither reward property is touched and the
        /// earlier text stays.
        /// </summary>
        private void SetAllianceBonuses(AlianceAchievementBonusInfo bonusInfo, bool current)
        {
            var rewardBuilder = new StringBuilder();
            if (bonusInfo.BonusAllianceRatingK > 0d)
            {
                rewardBuilder.AppendLine(
                    string.Format(Localizer.Instance.Localize("controls-allianceAchievementBonus-allianceRating"), bonusInfo.BonusAllianceRatingK * 100d));
            }
            if (bonusInfo.AntigenBonus > 0d)
            {
                rewardBuilder.AppendLine(
                    string.Format(Localizer.Instance.Localize("controls-allianceAchievementBonus-antigenBonus"), bonusInfo.AntigenBonus));
            }
            if (bonusInfo.AttackBonus > 0d)
            {
                rewardBuilder.AppendLine(
                    string.Format(Localizer.Instance.Localize("controls-allianceAchievementBonus-attackBonus"), bonusInfo.AttackBonus));
            }
            if (bonusInfo.DefenseBonus > 0d)
            {
                rewardBuilder.AppendLine(
                    string.Format(Localizer.Instance.Localize("controls-allianceAchievementBonus-defenseBonus"), bonusInfo.DefenseBonus));
            }
            if (bonusInfo.InfluencePoints > 0d)
            {
                rewardBuilder.AppendLine(string.Format("{0} {1}",
                    Localizer.Instance.Localize("controls-allianceInfoControl-influenceText"),
                    AllianceInfoHelper.ConvertAchievementInfluencePoints(bonusInfo.InfluencePoints)));
            }

            if (rewardBuilder.Length == 0)
            {
                return;
            }

            // Removes the line break left by the last AppendLine so there is no blank line at the
            // bottom.
            var result = rewardBuilder.ToString().TrimEnd('\n', '\r');
            if (current)
            {
                CommonRewardCurrent.Set(result);
            }
            else
            {
                CommonRewardNext.Set(result);
            }
        }

        /// <summary>
        /// Adds a skill-point line when the value is non-zero, plus one line per troop type in the
        /// form "count name", for example "10 &lt;name&gt;". The text is not trimmed, and nothing
        /// is written when no line was built.
        /// </summary>
        private void SetPersonalBonuses(AlianceAchievementBonusInfo bonusInfo)
        {
            var rewardBuilder = new StringBuilder();
            if (bonusInfo.BonusUserSkillPoints != 0)
            {
                rewardBuilder.AppendLine(Localizer.Instance.Localize(
                    "controls-allianceAchievementBonus-skillPointForUser", bonusInfo.BonusUserSkillPoints));
            }

            if (bonusInfo.BonusUserTroops != null)
            {
                foreach (var bonusTroops in bonusInfo.BonusUserTroops.CountByType)
                {
                    var troopType = StaticData.GetObjectType(bonusTroops.Key);
                    rewardBuilder.AppendLine(Localizer.Instance.Localize(
                        "controls-allianceAchievementBonus-userTroopsBonus", bonusTroops.Value + " " + (string) troopType.Name));
                }
            }

            if (rewardBuilder.Length != 0)
            {
                PersonalReward.Set(rewardBuilder.ToString());
            }
        }

        public void GetReward()
        {
            // While the overlay is showing a command is already in flight, so repeated clicks send
            // nothing.
            if (ShowOverlay)
            {
                return;
            }

            var cmd = new AllianceAchievementApplyBonusCmd(CurrentState.AchievementTypeId);
            cmd.IfStarting(cmd1 => ShowOverlay.Set(true))
                .IfOk(cmd1 =>
                {
                // The caller's callback runs before the context is marked dirty.
                if (CurrentState.ApplyBonusCallback != null) CurrentState.ApplyBonusCallback();
                MarkAsDirty();
                })
                .IfFinished(cmd1 => ShowOverlay.Set(false))
                .Execute();
        }

        /// <summary>
        /// Level is the level already reached (0 means none), and Value is the raw progress
        /// compared against the next level's target.
        /// </summary>
        public class State
        {
            public long AllianceId;
            public bool UserCanTakeBonus;
            public long Value;
            public int Level;
            public AllianceAchievementTypeId AchievementTypeId;
            public Action ApplyBonusCallback;
        }
    }
}
