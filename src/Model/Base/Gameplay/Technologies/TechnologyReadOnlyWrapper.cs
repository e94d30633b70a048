/*
 * Answers queries about one user's technologies, reading the list of researched technologies in
 * the user's technology center, which it takes from the game data when it is built. Each query
 * walks that list or matches it against the static object types. Queries cover lookup by type id,
 * research in progress, whether all technologies are at max level, limit bonuses summed over
 * levels, prerequisite chains, drawing requirements and quest progress. The read-only base never
 * changes the list. The TechnologyWrapper subclass adds and removes entries and queues the
 * affected technology on OnChanged.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Quests.Completions;


namespace Assets.Model.Base.Gameplay.Technologies
{
    public abstract class TechnologyWrapperReadOnly
    {
        /// <summary>
        /// Technology center of the user; every query reads its ReasearchedTechnologies list.
        /// </summary>
        protected readonly TechnologyCenter Data;
        protected UserWrapper User;
        /// <summary>
        /// Gets the affected technology queued each time the subclass adds or removes one.
        /// </summary>
        public readonly UserEvent<SceneObject> OnChanged = new UserEvent<SceneObject>("Technologies.OnChanged"); 

        protected TechnologyWrapperReadOnly(User user, UserWrapper wrapper)
        {
            this.Data = user.GameData.TechnologyCenter.MustBeUpdatable();
            this.User = wrapper;
        }

        #region Technology settings
        /// <summary>
        /// Returns the first researched technology with this type id. When there is none and the
        /// user is buying something, it returns what User.Buying gives for the static type instead,
        /// so callers may get the object being bought. Otherwise it returns null.
        /// </summary>
        public SceneObject this[int typeId]
        {
            get
            {
                var technology = Data.ReasearchedTechnologies.FirstOrDefault(t => t.TypeId == typeId);

                if (technology == null && User.Buying != null)
                {
                    return User.Buying.GetBuyingObject(StaticData.GetObjectType(typeId));
                }

                return technology;
            }
        }

        /// <summary>
        /// The type of the user's technology of that type id, as the indexer gives it.
        /// </summary>
        public SceneObjectType GetCurrent(int typeId)
        {
            return this[typeId].Type;
        }

        public IEnumerable<SceneObject> Get()
        {
            // Gives a read-only view of the list, or an empty sequence when the list is null.
            return Data.ReasearchedTechnologies?.AsReadOnly() ?? Enumerable.Empty<SceneObject>();
        }
        #endregion

        #region Technology info
        /// <summary>
        /// First technology with construction in progress at any level, covering both first
        /// research and upgrades.
        /// </summary>
        public SceneObject ResearchingTechnology
        {
            get
            {
                return
                    Data.ReasearchedTechnologies.FirstOrDefault(
                        t => t.ConstructionInfo != null && t.ConstructionInfo.IsInProgress);
            }
        }

        /// <summary>
        /// In-progress technology that already has a level, that is an upgrade of something
        /// researched.
        /// </summary>
        public SceneObject UpgradingTechnology
        {
            get
            {
                return
                    Data.ReasearchedTechnologies.FirstOrDefault(
                        t => t.ConstructionInfo != null && t.ConstructionInfo.IsInProgress && t.ConstructionInfo.Level > 0);
            }
        }

        /// <summary>
        /// In-progress technology still at level 0, that is first-time research.
        /// </summary>
        public SceneObject DiscoveringTechnology
        {
            get
            {
                return
                    Data.ReasearchedTechnologies.FirstOrDefault(
                        t => t.ConstructionInfo != null && t.ConstructionInfo.IsInProgress && t.ConstructionInfo.Level == 0);
            }
        }

        /// <summary>
        /// True only when every static type marked IsTechnology is present and at its MaxLevel.
        /// With no technology types at all it is true.
        /// </summary>
        public bool AllTechnologiesResearched
        {
            get
            {
                foreach (var technologyType in StaticData.Current.SceneObjectTypes.Where(c => c.IsTechnology))
                {
                    var technology = Data.ReasearchedTechnologies.Find(s => s.TypeId == technologyType.Id);
                    if (technology == null) return false;
                    if (technology.MaxLevel != technology.Level) return false;
                }
                return true;
            }
        }
        #endregion

        #region Technology requirements
        /// <summary>
        /// True when any required object of the type carries drawing info; types without technology
        /// or saleable info, or without type-wide required objects, never need drawings.
        /// </summary>
        public bool TechnologyRequiresDrawings(SceneObjectType objectType)
        {
            if (objectType.TechnologyInfo == null || objectType.SaleableInfo == null || objectType.SaleableInfo.RequiredObjects == null) return false;

            foreach (var requiredObject in objectType.SaleableInfo.RequiredObjects)
            {
                var requiredSot = StaticData.GetObjectType(requiredObject.TypeId);
                if(requiredSot.DrawingInfo != null)
                    return true;
            }
            return false;
        }
        #endregion

        #region Additional properties
        /// <summary>
        /// Adds up UnitCountLimitBonus from the current level of each researched technology. For
        /// example, bonuses with AttackCount 1 and 2 give 3.
        /// </summary>
        public MovingUnitCount GetMovingUnitCountLimit()
        {
            var result = new MovingUnitCount();
            foreach (var technology in Data.ReasearchedTechnologies)
            {
                var sot = StaticData.GetObjectType(technology.TypeId);
                var level = technology.Level;
                // Level 0 means not yet researched, and types with no level infos have nothing to
                // read, so both are skipped.
                if(level < 1 || sot.TechnologyInfo.LevelInfos.Length == 0) continue;

                var movingUnitCount = sot.TechnologyInfo.GetLevelInfo(level).UnitCountLimitBonus;
                if (movingUnitCount == null) continue;

                result.AttackCount += movingUnitCount.AttackCount;
                result.CaravansCount += movingUnitCount.CaravansCount;
                result.ReconCount += movingUnitCount.ReconCount;
            }
            return result;
        }

        /// <summary>
        /// Sums army size bonuses as above. Emitter limits are added element by element, so [2,3]
        /// followed by [1,1] gives [3,4].
        /// </summary>
        public ArmySize GetArmySizeLimit()
        {
            var result = new ArmySize();
            foreach (var technology in Data.ReasearchedTechnologies)
            {
                var sot = StaticData.GetObjectType(technology.TypeId);
                var level = technology.Level;
                if (level < 1 || sot.TechnologyInfo.LevelInfos.Length == 0) continue;

                var armySize = sot.TechnologyInfo.GetLevelInfo(level).ArmySizeLimitBonus;
                if (armySize == null) continue;

                result.SingleLimit += armySize.SingleLimit;
                result.CooperativeMineLimit += armySize.CooperativeMineLimit;
                // ToArray makes a new array, so the += below never writes into the static level
                // info's own array.
                if (result.EmitterLimits == null) result.EmitterLimits = armySize.EmitterLimits?.ToArray();
                else if (armySize.EmitterLimits != null)
                    for (var index = 0; index < result.EmitterLimits.Length; index++)
                    {
                        // Assumes every later bonus with an emitter array has one at least as long
                        // as the first.
                        result.EmitterLimits[index] += armySize.EmitterLimits[index];
                    }
            }
            return result;
        }

        /// <summary>
        /// Goes through the indexer, so an object being bought counts as well. The default level 1
        /// means researched at least once. For example, a level 2 technology fails a check for
        /// level 3.
        /// </summary>
        public bool HasActiveTechnology(int typeId, int level = 1)
        {
            var technology = this[typeId];
            if (technology == null) return false;
            return technology.Level >= level;
        }

        /// <summary>
        /// Collects technologies that are not active and need drawings, and whose whole
        /// prerequisite chain holds no inactive technology that needs drawings. This gives the next
        /// ones reachable without learning other drawing technologies first.
        /// </summary>
        public SceneObjectType[] GetNearestUnlearnedTechnologiesWithDrawings()
        {
            var result = new List<SceneObjectType>();
            foreach (var t in StaticData.Current.SceneObjectTypes.Where(t => t.TechnologyInfo != null
                                                                             && !HasActiveTechnology(t.Id)
                                                                             && this.TechnologyRequiresDrawings(t)))
            {
                if (!GetPrecedingTechnologies(t)
                    .Any(pt => !HasActiveTechnology(pt.Id)
                             && this.TechnologyRequiresDrawings(pt)))
                {
                    result.Add(t);
                }
            }
            return result.ToArray();
        }

        public List<SceneObjectType> GetPrecedingTechnologies(SceneObjectType sceneObjectType)
        {
            var precedingTechnologies = new List<SceneObjectType>();
            // Uses the first level's required objects when any level defines a list, and the
            // type-wide list otherwise.
            var requiredObjects = !sceneObjectType.SaleableInfo.LevelInfos.All(li => li.RequiredObjects == null)
                ? sceneObjectType.SaleableInfo.LevelInfos[0].RequiredObjects
                : sceneObjectType.SaleableInfo.RequiredObjects;
            if (requiredObjects == null) return precedingTechnologies;
            // Walks depth-first and adds only required types that have both technology and
            // saleable info. A prerequisite shared by several branches is added once per branch.
            foreach (var reqObj in requiredObjects)
            {
                var reqSot = StaticData.GetObjectType(reqObj.TypeId);
                if (reqSot.TechnologyInfo != null && reqSot.SaleableInfo != null)
                {
                    precedingTechnologies.Add(reqSot);
                    precedingTechnologies.AddRange(this.GetPrecedingTechnologies(reqSot));
                }
            }
            return precedingTechnologies;
        }
        #endregion

        #region Quest
        /// <summary>
        /// Returns the quest's technology only when it is exactly one level below the quest target
        /// and under construction. For example, a target of level 3 needs the technology at level 2
        /// in progress. Otherwise it returns null.
        /// </summary>
        public SceneObject GetRequiredTechologyInProgress(QuestCompletion completion)
        {
            if (completion.ByTechnology == null)  return null;

            var technology = this[completion.ByTechnology.SotId];
            if (technology == null || technology.Level != completion.ByTechnology.Level - 1
                                   || technology.ConstructionInfo == null
                                   || !technology.ConstructionInfo.IsInProgress)
                return null;

            return technology;
        }

        public bool CheckTechnologyInProgress()
        {
            // True when at least one technology is under construction.
            return Data.ReasearchedTechnologies.Count(t => t.ConstructionInfo != null && t.ConstructionInfo.IsInProgress) > 0;
        }

        public void GetTechnologyQuestProgress(QuestCompletion completion, SceneObject technolotyInProgress, out float progress, out string description, out double? totalLeftSeconds)
        {
            // Defaults of 0, an empty string and null are kept when there is no technology quest
            // or progress and time data are missing.
            progress = 0f;
            description = string.Empty;
            totalLeftSeconds = null;
            if (completion.ByTechnology == null) return;

            if (technolotyInProgress == null || technolotyInProgress.ConstructionInfo.Progress == null || technolotyInProgress.ConstructionInfo.LeftTime == null)
                return;

            // Progress arrives as a percentage, so 45 becomes 0.45.
            progress = technolotyInProgress.ConstructionInfo.Progress.Value / 100f;
            var progressTime = technolotyInProgress.ConstructionInfo.LeftTime.Value;
            // The formatted time is left empty when one second or less remains. The raw seconds
            // are still returned below.
            description = progressTime.TotalSeconds > 1
                    ? ViewModel.Base.Common.Misc.FormatHelper.GetDateTimeString(progressTime, ViewModel.Base.Common.Misc.DateFormatModes.Full, true)
                    : string.Empty;
            totalLeftSeconds = technolotyInProgress.ConstructionInfo.LeftTime.Value.TotalSeconds;
        }
        #endregion
    }

    /// <summary>
    /// Mutable variant; every change goes through Add or Remove, which both notify OnChanged.
    /// </summary>
    public class TechnologyWrapper : TechnologyWrapperReadOnly
    {
        public TechnologyWrapper(User user, UserWrapper wrapper)
            : base(user, wrapper)
        {
        }

        public void Add(SceneObject technology)
        {
            // Appends without checking for an entry of the same type. Lookups by type id then see
            // only the first one.
            Data.ReasearchedTechnologies.Add(technology);

            OnChanged.Enqueue(technology);
        }

        public void Remove(SceneObject technology)
        {
            // Removes every entry with the same type id, not only this instance. The event carries
            // the object that was passed in.
            Data.ReasearchedTechnologies.RemoveAll(t => t.TypeId == technology.TypeId);

            OnChanged.Enqueue(technology);
        }
    }
}
