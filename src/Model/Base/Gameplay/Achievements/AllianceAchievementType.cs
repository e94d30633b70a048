/*
 * Describes alliance achievements from both sides. AllianceAchievementType holds the texts and
 * per-level target values and bonuses, and AllianceAchievementUserInfo holds one user's active
 * level and per-level bonus state. AlianceAchievementBonusInfo separates alliance-wide bonuses
 * from those granted to the user, which HasUserBonus checks. AllianceAchievementUserInfo takes
 * newer data through Update and offers CalcHash.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Troops;
using Json;
using JetBrains.Annotations;

namespace Assets.Model.Base.Gameplay.Achievements
{
    public class AllianceAchievementType : ILeveledTypeInfo<AllianceAchievementLevelInfo>
    {
        [JsonAttribute("i")]
        public AllianceAchievementTypeId TypeId;
        [JsonAttribute("n")]
        public LocalizedText TextName;
        [JsonAttribute("g")]
        public LocalizedText TextGoal;
        [JsonAttribute("p")]
        public LocalizedText TextProgress;
        [JsonAttribute("c")]
        public LocalizedText TextCompleted;

        [CanBeNull]
        [JsonAttribute("li")]
        public AllianceAchievementLevelInfo[] LevelInfos { get; set; }
    }

    public class AllianceAchievementLevelInfo
    {
        [JsonAttribute("v")]
        public long Value;
        [JsonAttribute("b")]
        public AlianceAchievementBonusInfo BonusInfo;
    }

    public class AlianceAchievementBonusInfo
    {
        [JsonAttribute("r")]
        public double BonusAllianceRatingK;
        [JsonAttribute("s")]
        public int BonusUserSkillPoints;
        [JsonAttribute("t")]
        public Troops.Troops BonusUserTroops;
        [JsonAttribute("a")]
        public int? BonusArtifactTypeId;
        [JsonAttribute("m")]
        public double AntigenBonus;
        [JsonAttribute("o")]
        public double AttackBonus;
        [JsonAttribute("d")]
        public double DefenseBonus;
        [JsonAttribute("f")]
        public double InfluencePoints;

        public bool HasUserBonus()
        {
            // Since && binds tighter than ||, this is true for non-zero skill points, a non-null
            // and non-empty troop set, or any artifact id; a level with only rating, antigen,
            // attack, defense or influence bonuses returns false.
            return BonusUserSkillPoints != 0 || BonusUserTroops != null && !BonusUserTroops.IsEmpty || BonusArtifactTypeId != null;
        }
    }

    public class AllianceAchievementUserLevelInfo
    {
        [JsonAttribute("b")]
        public AllianceAchievementBonusState BonusState;
        [JsonAttribute("c")]
        public long AppendAllianceId;
        [JsonAttribute("w")]
        public long? CompletedAllianceId;
        [JsonAttribute("u")]
        public long? AppliedBonusAllianceId;
    }

    public class AllianceAchievementUserInfo : IUpdatable<AllianceAchievementUserInfo>
    {
        [JsonAttribute("t")]
        public AllianceAchievementTypeId TypeId;
        [JsonAttribute("l")]
        public int? ActiveLevel;
        /// <summary>
        /// Keyed by int; CalcHash reads only the values.
        /// </summary>
        [JsonAttribute("i")]
        public Dictionary<int, AllianceAchievementUserLevelInfo> LevelsInfo;

        public void Update(UserEditContext user, AllianceAchievementUserInfo other)
        {
            ActiveLevel = other.ActiveLevel;
            // TypeId is not copied, and the dictionary is assigned as a whole rather than merged.
            LevelsInfo = other.LevelsInfo;
        }

        public int CalcHash()
        {
            int hash = (int) TypeId;
            if (ActiveLevel.HasValue)
                hash = hash*397 ^ ActiveLevel.Value;

            if (LevelsInfo != null)
            {
                // The result depends on the dictionary's enumeration order, and the keys are not
                // hashed.
                foreach (var kvp in LevelsInfo)
                {
                    var levelInfo = kvp.Value;
                    hash = hash*397 ^ (int) levelInfo.BonusState;
                    // Casting a long id to int keeps only its low 32 bits.
                    hash = hash*397 ^ (int) levelInfo.AppendAllianceId;
                    // A null id skips the whole step, multiply included, so a null id and a zero
                    // id generally give different hashes.
                    if (levelInfo.CompletedAllianceId != null)
                        hash = hash*397 ^ (int) levelInfo.CompletedAllianceId.Value;
                    if (levelInfo.AppliedBonusAllianceId != null)
                        hash = hash * 397 ^ (int) levelInfo.AppliedBonusAllianceId.Value;
                }
            }

            return hash;
        }
    }
}
