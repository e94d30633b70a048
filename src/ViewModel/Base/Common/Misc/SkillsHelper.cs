/*
 * Derives skill availability, plus the localized bonus, upgrade-time, description and icon data
 * that a skill view shows, from a SkillType's per-level configuration and either the user's Skill
 * or a plain level number. IsAvailable and CheckRequired gate upgrades on the configured level
 * count and on prerequisite levels. The text and value methods work in pairs. For the
 * location-limit and robbery effects the number is folded into the text, so the matching value
 * method returns empty. Other effects get a generic caption plus a separately formatted value, and
 * several methods share StartSkillLevelWithBonus to find the first level whose effect is positive.
 */
namespace Assets.ViewModel.Base.Common.Misc
{
    using System;
    using System.Linq;

    using Assets.Model.Base.Common.Localization;
    using Assets.Model.Base.Gameplay;
    using Assets.Model.Base.Gameplay.Skills;
    using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;

    /// <summary>
    /// Holds no state; each method reads only its arguments plus the localizer and formatting
    /// helpers.
    /// </summary>
    static class SkillsHelper
    {
        public static bool IsAvailable(UserReadContext user, SkillType type, Skill skill)
        {
            // The number of configured level entries acts as the maximum level. With 5 entries a
            // skill at level 5 is no longer available, and a missing skill counts as level 0.
            var nextSkillLevel = type.LevelInfos.Length;
            var currentSkillLevel = skill == null ? 0 : skill.ConstructionInfo.Level;
            // Every requirement must be satisfied, and a null requirement list means the skill
            // has no prerequisites.
            return nextSkillLevel != currentSkillLevel && (type.RequiredSkills == null || type.RequiredSkills.All(requiredSkill => CheckRequired(requiredSkill, user)));
        }

        public static bool CheckRequired(RequiredSkill requiredSkill, UserReadContext user)
        {
            // Skills is indexed by skill type id. A null entry means the prerequisite is not
            // unlocked and fails the check even when RequiredLevel is 0.
            var userSkill = user.Skills[requiredSkill.SkillTypeId];
            return userSkill != null && (userSkill.ConstructionInfo.Level >= requiredSkill.RequiredLevel);
        }

        public static string GetNextLevelBonusText(SkillType skillType, int currLevel, bool isEchelon)
        {
            // Returns empty when the skill is already at LevelsCount, so it has no next level, and
            // for echelon skills.
            if (skillType != null && (currLevel != skillType.LevelsCount && !isEchelon))
            {
                string textToLocalize = string.Empty;
                bool isCommonSkillBonus = currLevel > 0; // до апгрейда у скилла может быть уже бонус 
                switch (skillType.EffectTypeId)
                {
                    case SkillEffectTypeId.OccupiedLocationsLimit:
                    case SkillEffectTypeId.AdditionalRobberyCount:
                        // These two effects describe the first level with a positive effect, not
                        // the level after currLevel. With per-level effects 0, 0, 1 the text uses
                        // level 3 and value 1 whatever the current level.
                        int startSkillLevelWithBonus = StartSkillLevelWithBonus(skillType);
                        var skillLevelInfo = skillType.GetLevelInfo<SkillLevelInfo>(startSkillLevelWithBonus);
                        if (skillLevelInfo == null)
                        {
                            return string.Empty;
                        }

                        string effectFormat = Localizer.Instance.Localize(skillType.EffectTypeId == SkillEffectTypeId.OccupiedLocationsLimit ? "popup-skillInfo-occupiedLocationLimit-afterUpgradingToLevel-additionalLocations" : "popup-skillInfo-robbery-afterUpgradingToLevel-additionalRobbery");
                        return string.Format(effectFormat, startSkillLevelWithBonus, Math.Round(skillLevelInfo.EffectValue, 3));
                    case SkillEffectTypeId.TroopsMovementSpeed:
                    case SkillEffectTypeId.TechnologyResearchSpeed:
                    case SkillEffectTypeId.CyborgsCount:
                    case SkillEffectTypeId.BuildingRepairSpeed:
                    case SkillEffectTypeId.BattleExperience:
                        // The first-bonus key is used only at level 0; any higher level picks the
                        // next-bonus wording.
                        textToLocalize = isCommonSkillBonus ? "popup-skillInfo-nextBonus" : "popup-skillInfo-firstBonus";
                        break;
                    case SkillEffectTypeId.TroopsTrainingSpeed:
                    case SkillEffectTypeId.TroopsResourcesConsumtion:
                    case SkillEffectTypeId.MutationCost:
                        textToLocalize = isCommonSkillBonus ? "popup-skillInfo-nextDecreasingBonus" : "popup-skillInfo-firstDecreasingBonus";
                        break;
                }

                // Effect types not listed in the switch leave the key as string.Empty.
                return Localizer.Instance.Localize(textToLocalize);
            }

            return string.Empty;
        }

        public static string GetNextLevelBonusValue(SkillType skillType, int currLevel)
        {
            // If the first positive-effect level is the last level, no value is shown for any
            // current level. For example, LevelsCount 3 with effects 0, 0, 5 returns empty.
            if (StartSkillLevelWithBonus(skillType) != skillType.LevelsCount)
            {
                var skillLevelInfo = skillType.GetLevelInfo<SkillLevelInfo>(currLevel + 1);

                // Uses the absolute value, so a negative effect still produces a value, unlike
                // StartSkillLevelWithBonus, which counts only positive ones.
                if (skillLevelInfo != null && Math.Abs(skillLevelInfo.EffectValue) >= double.Epsilon)
                {
                    // The effect is rounded to three decimals before formatting, so 12.34567
                    // becomes 12.346.
                    var effectValue = Localizer.Instance.Localize("forms-GlobalMission-totalCollectedBonusPercent", Math.Round(skillLevelInfo.EffectValue, 3));
                    return effectValue;
                }

                return string.Empty;
            }

            return string.Empty;
        }

        public static string GetCurrentBonusText(SkillType skillType, int currLevel, bool isEchelon)
        {
            // Level 0 has no current bonus text, and echelon skills never get one.
            if (skillType != null && (currLevel != 0 && !isEchelon))
            {
                var skillLevelInfo = skillType.GetLevelInfo<SkillLevelInfo>(currLevel);
                if (skillLevelInfo == null)
                {
                    return string.Empty;
                }

                double value = Math.Round(skillLevelInfo.EffectValue, 3);

                string textToLocalize = string.Empty;
                switch (skillType.EffectTypeId)
                {
                    case SkillEffectTypeId.OccupiedLocationsLimit:
                        // Before the first positive-effect level these skills show no current
                        // bonus. With effects 0, 2, 3 a level-1 skill returns empty and level 2
                        // shows 2.
                        if (currLevel < StartSkillLevelWithBonus(skillType))
                        {
                            return string.Empty;
                        }

                        return Localizer.Instance.Localize("popup-skillInfo-occupiedLocationLimit-currentBonus-additionalLocations", value);
                    case SkillEffectTypeId.AdditionalRobberyCount:
                        if (currLevel < StartSkillLevelWithBonus(skillType))
                        {
                            return string.Empty;
                        }

                        return Localizer.Instance.Localize("popup-skillInfo-robbery-currentBonus-additionalRobbery", value);
                    case SkillEffectTypeId.TroopsMovementSpeed:
                    case SkillEffectTypeId.TechnologyResearchSpeed:
                    case SkillEffectTypeId.CyborgsCount:
                    case SkillEffectTypeId.BuildingRepairSpeed:
                    case SkillEffectTypeId.BattleExperience:
                        textToLocalize = "popup-skillInfo-currentBonus";
                        break;
                    case SkillEffectTypeId.TroopsTrainingSpeed:
                    case SkillEffectTypeId.TroopsResourcesConsumtion:
                    case SkillEffectTypeId.MutationCost:
                        textToLocalize = "popup-skillInfo-currentDecreasingBonus";
                        break;
                }

                return Localizer.Instance.Localize(textToLocalize);
            }

            return string.Empty;
        }
        public static string GetCurrentBonusValue(SkillType skillType, int currLevel)
        {
            // The location-limit and robbery values are already part of GetCurrentBonusText, so
            // this returns empty for them.
            switch (skillType.EffectTypeId)
            {
                case SkillEffectTypeId.OccupiedLocationsLimit:
                case SkillEffectTypeId.AdditionalRobberyCount:
                    return string.Empty;
                default:
                    var skillLevelInfo = skillType.GetLevelInfo<SkillLevelInfo>(currLevel);
                    // A zero effect yields empty rather than a formatted 0.
                    if (skillLevelInfo == null || Math.Abs(skillLevelInfo.EffectValue) < double.Epsilon)
                    {
                        return string.Empty;
                    }
                    
                    var value = Localizer.Instance.Localize("forms-GlobalMission-totalCollectedBonusPercent", Math.Round(skillLevelInfo.EffectValue, 3));
                    return value;
            }
        }

        private static int StartSkillLevelWithBonus(SkillType skillType)
        {
            if (skillType == null || skillType.LevelInfos == null)
            {
                return 0;
            }

            // Levels are 1-based, so the scan covers 1 through the number of level entries and
            // returns the first whose EffectValue is strictly positive. A result of 0 means none
            // was found, and it is also returned for null input.
            for (int level = 1; level <= skillType.LevelInfos.Length; level++)
            {
                var levelInfo = skillType.GetLevelInfo<SkillLevelInfo>(level);
                if (levelInfo != null && levelInfo.EffectValue > 0)
                {
                    return level;
                }
            }

            return 0;
        }

        public static string GetUpgradeTime(Skill skill, SkillType skillType, int currLevel)
        {
            bool isUnlocked = skill != null;

            if (skillType == null || (isUnlocked && skill.IsMaxLevel))
            {
                return string.Empty;
            }

            // Counts as in progress only when a remaining time is actually present.
            var isInProgress = isUnlocked && skill.ConstructionInfo.IsInProgress && skill.ConstructionInfo.LeftTime != null;

            var nextConfigInfo = skillType.GetLevelInfo<SkillLevelInfo>(currLevel + 1);

            // Checked before the in-progress branch, so even a running upgrade shows nothing if
            // there is no configuration for currLevel + 1.
            if (nextConfigInfo == null)
            {
                return string.Empty;
            }

            var ts = TimeSpan.FromSeconds(nextConfigInfo.ImprovementSeconds);

            // An upgrade in progress shows its remaining time; otherwise the next level's
            // configured duration is shown, so 5400 seconds becomes 1 hour 30 minutes.
            var time = isInProgress ? skill.ConstructionInfo.LeftTime.Value : ts;

            return FormatHelper.GetDateTimeString(time, DateFormatModes.Short, false, false, false, false);
        }

        public static string GetAdditionalDescription(SkillType skillType, int level)
        {
            switch (skillType.EffectTypeId)
            {
                case SkillEffectTypeId.AdditionalRobberyCount:
                    // Returns the localization key itself, not localized text, so the caller must
                    // localize it. The result is empty before the first positive-effect level.
                    return level < StartSkillLevelWithBonus(skillType) ? string.Empty : "popup-skillInfoPopup-additionalRobberyCount-additionalDescription";
                default:
                    return string.Empty;
            }
        }

        public static int GetSkillIconIndex(SkillType type)
        {
            int result;

            // int.TryParse sets result to 0 on failure, so a non-numeric UnityIcon falls back to
            // IconUrl, and two non-numeric values give index 0. For example, UnityIcon "x" with
            // IconUrl "12" yields 12.
            if (!int.TryParse(type.UnityIcon, out result))
            {
                int.TryParse(type.IconUrl, out result);
            }

            return result;
        }
    }
}
