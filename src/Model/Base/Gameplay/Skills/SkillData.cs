/*
 * Defines the skill data model: JSON-mapped types for owned skills and their static types, a
 * normalizer that finds completed skill improvements, and read-only queries over the user's skill
 * data. A Skill stores only its type id and construction info and resolves its SkillType lazily
 * from StaticData.Current. SkillNormalizable picks the earliest improvement finished by a given
 * time and wraps it in an event. SkillWrapperReadOnly answers queries on GameData.SkillData,
 * returning null, zero or false when that data is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Normalization;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;
using Json;

namespace Assets.Model.Base.Gameplay.Skills
{
    public class RequiredSkill
    {
        [Json("i")]
        public int SkillTypeId;
        [Json("l")]
        public int RequiredLevel;
    }
    public class Skill : IUpdatable<Skill>
    {
        [Json("t")]
        public int TypeId;
        private SkillType _type;
        /// <summary>
        /// Cached after the first non-null lookup; a null result is looked up again on the next
        /// access.
        /// </summary>
        public SkillType SkillType { get { return _type ?? (_type = StaticData.Current.SkillData.GetSkillType(TypeId)); } }
        [Json("c")]
        public ConstructionObjInfo ConstructionInfo;

        /// <summary>
        /// Reads the type through the SkillType property, so it is looked up when needed.
        /// </summary>
        public bool IsMaxLevel { get { return !(SkillType == null || ConstructionInfo == null) && ConstructionInfo.Level == SkillType.LevelsCount; } }

        public void Update(UserEditContext user, Skill other)
        {
            // Compared before merging, since after the update the two levels are equal and the
            // change could no longer be seen.
            var improved = ConstructionInfo.Level != other.ConstructionInfo.Level;
            UpdatableUtils.Update(user, ref ConstructionInfo, other.ConstructionInfo);
            if (improved)
            {
                user.Notifications.SkillResearchCompleted(this);
                user.Skills.OnChanged.Enqueue(this);
            }
        }

        public int CalcHash()
        {
            // Multiplication binds tighter than XOR, so this is (TypeId * 397) ^ hash; a missing
            // construction info contributes 0.
            return TypeId * 397 ^ (ConstructionInfo == null ? 0 : ConstructionInfo.CalcHash());
        }
    }

    public class SkillLevelInfo
    {
        [Json("v")]
        public double EffectValue;
        /// <summary>
        /// Duration in seconds
        /// </summary>
        [Json("t")]
        public long ImprovementSeconds;
    }
    public class SkillType : ILeveledTypeInfo<SkillLevelInfo>
    {
        [Json("i")]
        public int Id;
        [Json("n")]
        public LocalizedText Name;
        /// <summary>
        /// Permanent url for image
        /// </summary>
        [Json("u")]
        public string IconUrl;
        [Json("ui")]
        public string UnityIcon;
        [Json("x")]
        public int X;
        [Json("y")]
        public int Y;
        [Json("r")]
        public List<RequiredSkill> RequiredSkills;
        [Json("e")]
        public SkillEffectTypeId EffectTypeId;
        [Json("t")]
        public List<int> AffectedTypes;

        [Json("l")]
        public SkillLevelInfo[] LevelInfos
        {
            get; set;
        }
        /// <summary>
        /// Zero when LevelInfos is null.
        /// </summary>
        public int LevelsCount
        {
            get { return LevelInfos != null ? LevelInfos.Length : 0; }
        }
    }

    public class SkillNormalizable : INormalizable
    {
        private static SkillNormalizable _instance;
        private static readonly object SyncObj = new object();

        /// <summary>
        /// Double-checked lock: the lock is taken only while no instance exists, and the inner
        /// check keeps two threads from both creating one.
        /// </summary>
        public static SkillNormalizable Instance
        {
            get { if (_instance == null) 
                      lock (SyncObj) 
                      { 
                          if (_instance == null) 
                              _instance = new SkillNormalizable();
                      } 
                  return _instance;
            }
        }

        public INEvent GetNextEvent(UserEditContext user, DateTime time)
        {
            // No event while the skills feature is off or the user has no skill data.
            if (!AppModel.Settings.Features.SkillsEnabled || !user.Skills.HasSkillData)
                return null;
            var finishedSkill = GetNextFinishedSkill(user, ref time);
            // time now holds the chosen skill's finish time, which the event carries.
            return finishedSkill != null ? new NEventSkillFinished(finishedSkill, time) : null;
        }

        /// <summary>
        /// Each match lowers time to its own finish time, so a later skill must finish no later to
        /// replace it. E.g. with time 10 and finish times 8, 12, 5, 7 it takes 8, skips 12, takes
        /// 5, skips 7 and returns the skill finishing at 5. On equal times the later skill in the
        /// list wins.
        /// </summary>
        private Skill GetNextFinishedSkill(UserEditContext user, ref DateTime time)
        {
            Skill nextSkill = null;
            foreach (var skill in user.Skills.Get())
            {
                var finishTime = skill.ConstructionInfo.ConstructionFinishTime;
                if (finishTime == null || (finishTime != null && finishTime > time))
                    continue;
                nextSkill = skill;
                time = (DateTime)finishTime;
            }
            return nextSkill;
        }
    }

    public abstract class SkillWrapperReadOnly
    {
        /// <summary>
        /// Checked as updatable in the constructor; every query reads GameData.SkillData, which may
        /// be null.
        /// </summary>
        protected readonly UserGameData GameData;

        /// <summary>
        /// The skill commands and Skill.Update enqueue changed skills into this event.
        /// </summary>
        public readonly UserEvent<Skill> OnChanged = new UserEvent<Skill>("Skills.OnChanged");
        protected SkillWrapperReadOnly(User user)
        {
            GameData = UpdatableUtils.MustBeUpdatable(user.GameData);
        }

        public bool HasSkillData
        {
            get { return GameData.SkillData != null; }
        }

        public bool HasSkills
        {
            get
            {
                // Only skills with at least one level count; a skill that exists with level 0 is
                // ignored.
                return HasSkillData && GameData.SkillData.Skills.Any(skill => skill.ConstructionInfo.Level > 0);
            }
        }
    
        /// <summary>
        /// Скилл, улучшение которого запущено в данный момент
        /// </summary>
        public Skill ResearchingSkill { get { return GetResearchingSkill(); } }

        /// <summary>
        /// Все ли скиллы полностью улучшены
        /// </summary>
        public bool AllSkillsResearched
        {
            get
            {
                if (!HasSkillData)
                    return false;
                // Every skill type in static data needs a matching owned skill at its full level
                // count; one missing type is enough to return false.
                foreach (var skillType in StaticData.Current.SkillData.SkillTypes)
                {
                    var skill = GameData.SkillData.Skills.Find(s => s.TypeId == skillType.Id && s.ConstructionInfo.Level == skillType.LevelsCount);
                    if (skill == null)
                        return false;
                }
                return true;
            }
        }

        public IEnumerable<Skill> Get()
        {
            // Null when there is no skill data; otherwise a read-only view of the list.
            return GameData.SkillData == null ? null : GameData.SkillData.Skills.AsReadOnly();
        }

        public Skill GetResearchingSkill()
        {
            if (GameData.SkillData == null || GameData.SkillData.Skills == null)
                return null;
            foreach (var skill in GameData.SkillData.Skills)
                if (skill.ConstructionInfo != null && skill.ConstructionInfo.IsInProgress)
                    return skill;
            return null;
        }

        public Skill this[int skillTypeId]
        {
            get
            {
                // SingleOrDefault throws if two skills share the type id and returns null when
                // none has it.
                return GameData.SkillData == null ? null : GameData.SkillData.Skills.SingleOrDefault(s => s.TypeId == skillTypeId);
            }
        }

        public int Points
        {
            get
            {
                return GameData.SkillData != null ? GameData.SkillData.SkillPoints : 0;
            }
        }
        public int PointDiscardsCount
        {
            get
            {
                return GameData.SkillData != null ? GameData.SkillData.PointDiscardsCount : 0;
            }
        }

        /// <summary>
        /// Is skill improvement process launched at the moment?
        /// </summary>
        public bool IsSkillResearching()
        {
            // Counts every skill whose construction info reports progress, while
            // GetResearchingSkill stops at the first one.
            return HasSkillData && GameData.SkillData.Skills.Count(s => s.ConstructionInfo != null && s.ConstructionInfo.IsInProgress) > 0;
        }

        /// <summary>
        /// Бонус скорости перемещения отдельных юнитов
        /// Key - typeId
        /// </summary>
        public Dictionary<int, double> GetTroopsMovementSpeedBonus(IEnumerable<int> typeIds)
        {
            if (GameData.SkillData == null)
                return null;
            // Every requested id starts at 0; duplicate ids in typeIds make ToDictionary throw.
            var result = typeIds.ToDictionary(typeId => typeId, typeId => (double)0);
            foreach (var skill in GameData.SkillData.Skills)
            {
                var type = skill.SkillType;
                if (skill.ConstructionInfo.Level == 0 ||
                    type.EffectTypeId != SkillEffectTypeId.TroopsMovementSpeed ||
                    type.AffectedTypes == null || type.AffectedTypes.Count == 0)
                    continue;
                // Bonuses add up; e.g. two speed skills with values 0.1 and 0.05 that both affect
                // type 4 give result[4] = 0.15. Affected types that were not requested are
                // ignored.
                var bonus = type.GetLevelInfo(skill.ConstructionInfo.Level).EffectValue;
                foreach (var typeId in type.AffectedTypes)
                    if (result.ContainsKey(typeId))
                        result[typeId] += bonus;
            }
            return result;
        }

        public Resources GetDiscardPrice()
        {
            // The number of previous discards selects the price; with three prices, attempts 0 to
            // 2 use their own entry and any later attempt pays the last one.
            var attempt = GameData.SkillData != null ? GameData.SkillData.PointDiscardsCount : 0;
            var prices = StaticData.Current.SkillData.PointsDiscardPriceByAttempt;
            return attempt < prices.Length ? prices[attempt] : prices.Last();
        }
    }
}
