/*
 * Answers read-only questions about a user's sector scene: finding buildings by id, slot, type,
 * level and construction state, totalling defence from buildings and the current city skin,
 * deciding whether a resource building can be clicked, and turning building-quest completions into
 * progress values. The constructor takes the scene, sector and game data from the user and keeps
 * the user wrapper for quests, resources and time. Most queries scan Scene.SceneObjects directly.
 * GetSectorDefence reads Buildings and GetTargetSlot reads SlotsForSceneObjects; this class never
 * assigns either, so a subclass must fill both before those calls.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using Assets.Dependencies.Logging;
using System.Collections.ObjectModel;
using Assets.ViewModel.Base.Common.Misc;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.Model.Base.Gameplay.SectorScene
{
    /// <summary> Экземпляр Сектора </summary>
    public abstract class SectorWrapperReadOnly
    {
        #region Const
        /// <summary> Hit limit of resource buildings while quest 200151 is open </summary>
        public const int ClickerMinResourcesAmountWithQuest = 1;
        /// <summary> Hit limit of resource buildings </summary>
        public const int ClickerMinResourcesAmount = 5;
        /// <summary> Hit resources interval </summary>
        public const int ClickerCollectMinutesDelay = 5;
        #endregion

        #region Fields
        /// <summary> Название сектора .</summary>
        public string Name { get { return Sector.Name; } }

        /// <summary> Аватарка сектора.</summary>
        public string Avatar { get { return Sector.Avatar; } }

        /// <summary> Последнее время клика по зданию</summary>
        protected Dictionary<Int64, DateTime> LastClickedBuildingsTime = new Dictionary<long, DateTime>();

        /// <summary> Наборы зданий по кликам</summary>
        protected Dictionary<long, ClickedBuildingInfo> ClickedBuildings = new Dictionary<long, ClickedBuildingInfo>();

        /// <summary> Здания по слотам</summary>
        protected Dictionary<int, SceneObject> SlotsForSceneObjects;

        /// <summary> Сцена сектора</summary>
        protected readonly Scene Scene;

        /// <summary> Сектор</summary>
        protected readonly Sector Sector;

        /// <summary> Игровые данные пользователя</summary>
        protected readonly UserGameData GameData;

        /// <summary> Обёртка пользователя</summary>
        protected readonly UserWrapper User;

        #endregion

        #region Constructor

        protected SectorWrapperReadOnly(User user, UserWrapper wrapper)
        {
            // Reads through user.GameData.Sector.SectorScene, so the user, its GameData and its
            // Sector must all be non-null when the wrapper is built.
            Scene = user.GameData.Sector.SectorScene.MustBeUpdatable();
            Sector = user.GameData.Sector.MustBeUpdatable();
            GameData = user.GameData.MustBeUpdatable();
            User = wrapper;
        }
        #endregion

        #region Events
        /// <summary>
        /// Событие, вызываемое при изменении данных пользователя.
        /// </summary>
        public UserEvent OnUserInfoChanged = new UserEvent("Sector.OnUserInfoChanged");

        public UserEvent OnSkinChanged = new UserEvent("Sector.SkinChanged");

        /// <summary>
        /// Each event is created with a fixed name string; none of them is raised anywhere in this
        /// class.
        /// </summary>
        public UserEvent<SceneObject> OnBuildingsAdded = new UserEvent<SceneObject>("Sector.OnBuildingsAdded");
        public UserEvent<SceneObject> OnBuildingsRemoved = new UserEvent<SceneObject>("Sector.OnBuildingsRemoved");
        public UserEvent<SceneObject> OnBuildingFinished = new UserEvent<SceneObject>("Sector.OnBuildingFinished");
        public UserEvent<SceneObject> OnBuildingUpgradeStarted = new UserEvent<SceneObject>("Sector.OnBuildingUpgradeStarted");

        #endregion

        #region Properties
        /// <summary> Строения на базе </summary>
        public ReadOnlyCollection<SceneObject> Buildings { get; protected set; }

        /// <summary>
        /// In a static initializer GetCurrentMethod returns the type initializer, so the logger is
        /// keyed by SectorWrapperReadOnly even when a derived class uses it.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ReadOnlyCollection<long> BuildingsDeletedByUserTypeIds { get; protected set; }
        #endregion

        #region Methods
        /// <summary> Находит объект на базе по его идентификатору </summary>
        public SceneObject GetBuilding(long id)
        {
            // Linear scan of the scene; returns null when no object has this id.
            return Scene.SceneObjects.FirstOrDefault(o => o.Id == id);
        }

        public SceneObject GetBuildingOnSlot(int slotId)
        {
            // The dictionary indexer throws when slotId is not a key. A slot that is present but
            // empty gives null, and GetTargetSlot treats null as a free slot.
            return SlotsForSceneObjects[slotId];
        }

        public SceneObject GetBuildingByType(int typeId, int minLevel = 0)
        {
            // Returns the first match in scene order, not the highest level;
            // GetBuildingWithMaxLevel finds the highest.
            return Scene.SceneObjects.FirstOrDefault(o => o.TypeId == typeId && o.Level >= minLevel);
        }

        /// <summary> Возвращает постройки </summary>
        public IEnumerable<SceneObject> GetBuildings(int typeId, int minLevel = 0)
        {
            // Lazy query, so it rescans the scene each time it is enumerated; callers that need
            // the result twice call ToList.
            return Scene.SceneObjects.Where(o => o.Type.Id == typeId && o.ConstructionInfo.Level >= minLevel);
        }

        /// <summary> Возвращает все активные постройки </summary>
        public IEnumerable<SceneObject> GetActiveBuildings()
        {
            return Scene.SceneObjects.Where(o => o.ConstructionInfo.Level > 0);
        }

        public IEnumerable<SceneObject> GetBuildingsByType(int sotId)
        {
            return Scene.SceneObjects.Where(so => so.TypeId == sotId);
        }
        
        public bool HasAnyBuilding(params int[] typeIds)
        {
            // With no typeIds passed, Contains never matches, so the result is false.
            return Scene.SceneObjects.Any(so => typeIds.Contains(so.TypeId));
        }

        public bool HasActiveBuilding(int typeId, int level, int count)
        {
            // Counts every match. For example, with level 2 and count 3, buildings at levels 1, 2,
            // 3 and 4 give three matches, so the result is true; a count of 0 is always true.
            return Scene.SceneObjects.Count(so => so.TypeId == typeId && so.ConstructionInfo.Level >= level) >= count;
        }

        public SceneObject[] GetBuildingInConstructionProgress(bool exceptReparing = true)
        {
            // With the default exceptReparing true, broken buildings whose construction is in
            // progress are left out; passing false includes them.
            return
                Scene.SceneObjects.Where(so => so.ConstructionInfo.IsInProgress && (!exceptReparing || !so.BuildingInfo.Broken)).
                    ToArray();
        }

        /// <summary> Возвращает время завершения строящихся зданий, которым нужен рабочий. </summary>
        public List<DateTime> GetBuildingFinishTimes(bool exceptReparing = true)
        {
            var result = new List<DateTime>();
            foreach (var building in Scene.SceneObjects)
            {
                if (!building.ConstructionInfo.IsInProgress) continue;
                if (exceptReparing && building.BuildingInfo.Broken) continue;
                // Uses the same filters as GetBuildingInConstructionProgress, and only adds
                // buildings that WorkerWrapper.IsBuildingNeedWorker accepts. Times come out in
                // scene order and are not sorted.
                if (WorkerWrapper.IsBuildingNeedWorker(building)) result.Add(building.ConstructionInfo.ConstructionFinishTime.Value);
            }
            return result;
        }

        public int GetRadarLevel()
        {
            // Takes the first radar in scene order; returns level 0 when the sector has none.
            var radar = GetBuildingsByType(BuildingTypeId.BuildingIdIndustrialRadar).FirstOrDefault();
            return radar != null ? radar.Level : 0;
        }

        public SceneObject GetBuildingWithMaxLevel(int typeId, int minLevel = 0, int? maxLevel = null)
        {
            var buildings = GetBuildings(typeId, minLevel).ToList();

            if (buildings.Count == 0)
            {
                return null;
            }
            // The best building is kept in a one-element array so the lazily evaluated Where reads
            // the latest best for each element. For example, levels 2, 5, 3, 7 with maxLevel 7
            // give 5, because 7 is not below 7. The first building is taken without the maxLevel
            // test.
            var sceneObject = new[] {buildings.First()};
            foreach (var b in buildings.Where(b => b.Level > sceneObject[0].Level && ((maxLevel.HasValue && b.Level < maxLevel.Value) || !maxLevel.HasValue)))
            {
                sceneObject[0] = b;
            }
            return sceneObject[0];
        }

        public SceneObject GetBuildingWithMaxLevelInProgress(int typeId, int minLevel, int? maxLevel)
        {
            // Only buildings whose construction is in progress are compared. When there are none,
            // the search falls back to GetBuildingWithMaxLevel over all buildings of the type.
            var buildings = GetBuildings(typeId, minLevel).Where((b) => b.ConstructionInfo != null && b.ConstructionInfo.IsInProgress).ToList();

            if (buildings.Count == 0)
            {
                return GetBuildingWithMaxLevel(typeId, minLevel, maxLevel);
            }
            var sceneObject = new[] { buildings.First() };
            foreach (var b in buildings.Where(b => b.Level > sceneObject[0].Level && ((maxLevel.HasValue && b.Level < maxLevel.Value) || !maxLevel.HasValue)))
            {
                sceneObject[0] = b;
            }
            return sceneObject[0];
        }

        public SceneObject GetBuildingOfSameGroupInProgress(SceneObjectType sot)
        {
            // Non-buildings, non-functional building types and the extractor rig give null.
            if (!sot.IsBuilding || (sot.BuildingInfo != null && !sot.BuildingInfo.IsFunctional) || sot.Id == BuildingTypeId.BuildingIdExtractorRig)
            {
                return null;
            }
            // sot only decides whether to search. The search then covers every functional
            // in-progress building except the extractor rig, and returns the one with the least
            // time left.
            return Scene.SceneObjects.Where(so => so.ConstructionInfo.IsInProgress && so.ConstructionInfo.LeftTime.HasValue && so.Type.BuildingInfo.IsFunctional && so.Type.Id != BuildingTypeId.BuildingIdExtractorRig).OrderBy(so => so.ConstructionInfo.LeftTime).FirstOrDefault();
        }

        public int GetSectorDefence(SlotKindId? slotKind = null)
        {
            int result = 0;
            foreach (var building in Buildings)
            {
                // Level-0 buildings add nothing. With slotKind set, only buildings whose type has
                // that slot kind count.
                if (building.Level == 0 || (slotKind != null && slotKind != building.Type.BuildingInfo.SlotKind))
                {
                    continue;
                }
                var src = building.Type.BuildingInfo.GetLevelInfo(building.Level).DefenceBonusPoints;
                if (src != null)
                    result += src.Value;
            }
            // The skin bonus is added only to the unfiltered total. For example, buildings giving
            // 10 and 15 plus a skin giving 5 total 30 with no filter, but a filter that matches
            // only the first building gives 10.
            return result + (slotKind != null ? 0 : GetCitySkinDefencePower());
        }

        /// <summary> Возвращает индекс свободного слота, куда можно построить здание </summary>
        public int? GetTargetSlot(int sotId)
        {
            int? result = null;
            var sot = StaticData.GetObjectType(sotId);
            // Picks the first slot of the type's slot kind that holds no building. It returns null
            // when all such slots are taken, and throws if a slot id is missing from
            // SlotsForSceneObjects.
            var slot = StaticData.Current.SlotData.Slots.Where(s => s.KindId == sot.BuildingInfo.SlotKind).FirstOrDefault(s => GetBuildingOnSlot(s.Id) == null);
            if (slot != null)
                result = slot.Id;
            return result;
        }
        #endregion
        #region Skin
        public UserCitySkinData SkinData
        {
            get
            {
                return GameData.CitySkinsData;
            }
        }

        /// <summary> Get CitySkin power </summary>
        public int GetCitySkinDefencePower()
        {
            // No skin data or the default skin gives no bonus.
            if (GameData.CitySkinsData == null || GameData.CitySkinsData.CurrentSkinTypeId == SectorSkinType.DefaultId)
            {
                return 0;
            }
            var type = StaticData.GetSectorSkinType(GameData.CitySkinsData.CurrentSkinTypeId);
            // An unknown skin type, or one without DefenceBonusPoints, gives 0.
            return type != null && type.DefenceBonusPoints.HasValue ? type.DefenceBonusPoints.Value : 0;
        }

        /// <summary> Get CitySkin intelligence points </summary>
        public int GetCitySkinIntelligenceDefencePower()
        {
            // Follows the same default-skin rule as GetCitySkinDefencePower; a missing
            // intelligence value gives 0.
            if (GameData.CitySkinsData == null || GameData.CitySkinsData.CurrentSkinTypeId == SectorSkinType.DefaultId)
            {
                return 0;
            }

            var defenceIntelligencePoints = StaticData.GetSectorSkinType(GameData.CitySkinsData.CurrentSkinTypeId).DefenceIntelligencePoints;
            return defenceIntelligencePoints == null ? 0 : defenceIntelligencePoints.Value;
        }
        #endregion

        /// <summary> Проверяет, можно ли кликнуть по ресурсному зданию и собрать ресурсы </summary>
        public bool CanClickResourceBuilding(SceneObject building)
        {
            DateTime lastClickDate;
            // A building that was never clicked leaves lastClickDate at default(DateTime), so the
            // delay check passes.
            LastClickedBuildingsTime.TryGetValue(building.Id, out lastClickDate);
            // While the resource-clicker quest is open, one unit of stored resource is enough;
            // otherwise five are needed.
            var minResourcesAmount = User.Quests.HasOpenStateByPrototype(FluentQuestId.ResourceClickers) ? ClickerMinResourcesAmountWithQuest : ClickerMinResourcesAmount;
            // Needs a local storage, enough stored resource, and the last click plus five minutes
            // to be before the normalized time. For example, a click at 10:00 blocks until after
            // 10:05.
            return building.BuildingInfo.LocalStorage != null && (int)building.BuildingInfo.LocalStorage.GetAny() >= minResourcesAmount &&
                   lastClickDate.AddMinutes(ClickerCollectMinutesDelay) < User.Normalization.Time;
        }

        /// <summary> Проверяет, есть ли место для ресурсов из хранилища здания </summary>
        public bool CheckStorageResourceCapacity(SceneObject so)
        {
            // Free space is taken as the resource limit minus the current raw resources.
            var max = User.Resources.ResourcesLimit.Clone();
            max.Substract(User.Resources.Raw);

            var diff = so.BuildingInfo.LocalStorage.Clone();
            // The building's storage is limited by that free space, and the result is true when
            // its Capacity is above zero.
            diff.ThresholdMax(max);

            return diff.Capacity() > 0;
        }

        public SceneObject GetQuestRequiredBuildingInProgress(QuestCompletion completion)
        {
            if (completion.ByBuilding == null)
            {
                return null;
            }
            var completionByBuilding = completion.ByBuilding;
            // Looks one level below the required one, so a level-3 requirement finds a level-2
            // building being upgraded; a required level of 0 stays 0.
            var desiredLevel = completionByBuilding.Level != 0 ? completionByBuilding.Level - 1 : 0;
            var buildings = GetBuildings(completionByBuilding.SotId, desiredLevel).ToList();

            if (buildings.Count == 0)
            {
                return null;
            }

            var result = buildings.First();

            // Only the first building at or above the desired level is checked. It is returned
            // only for a single-count requirement, at exactly the desired level, and while in
            // progress. For example, a first building at level 4 gives null even if a later
            // level-2 one is upgrading.
            if (result == null || completionByBuilding.CountRequired > 1 || result.Level != desiredLevel || !result.ConstructionInfo.IsInProgress)
            {
                return null;
            }

            return result;
        }

        /// <summary> Возвращает информацию о строительстве </summary>
        public void GetBuildingQuestProgress(QuestCompletion completion, SceneObject buildingInProgress, out float progress, out string description, out double? totalLeftSeconds)
        {
            // Outputs are reset first, so each early return leaves progress at 0, an empty
            // description and no seconds.
            totalLeftSeconds = null;
            progress = 0;
            description = string.Empty;

            var completionByBuilding = completion.ByBuilding;
            if (completionByBuilding == null)
            {
                return;
            }

            if (completionByBuilding.CountRequired > 1)
            {
                //NOTE: флаг CountBuild не выставляется при восстановлении квеста, исправляет ошибку
                if (completionByBuilding.CountBuilt < 0)
                    completionByBuilding.CountBuilt = GetBuildings(completionByBuilding.SotId, completionByBuilding.Level).Count();

                // The negative count is recomputed from the required Level itself, not Level minus
                // one. Progress can go above 1; for example, 5 built of 3 required gives about
                // 1.67.
                progress = (float)completionByBuilding.CountBuilt / completionByBuilding.CountRequired;

                // The displayed count is clamped to the range 0 to CountRequired, so 5 of 3 shows
                // as 3 of 3.
                var value = (completionByBuilding.CountBuilt <= completionByBuilding.CountRequired ? (completionByBuilding.CountBuilt >= 0 ? completionByBuilding.CountBuilt : 0) : completionByBuilding.CountRequired);
                description = Localizer.Instance.Localize("forms-quests-progressFormat", value, completionByBuilding.CountRequired);
            }
            else
            {
                // The single-building branch needs both Progress and LeftTime; otherwise it keeps
                // the defaults.
                if (buildingInProgress == null || !buildingInProgress.ConstructionInfo.Progress.HasValue || !buildingInProgress.ConstructionInfo.LeftTime.HasValue)
                {
                    return;
                }

                var leftTime = buildingInProgress.ConstructionInfo.LeftTime.Value;

                // Progress is read as a percentage, so 45 becomes 0.45.
                progress = buildingInProgress.ConstructionInfo.Progress.Value / 100.0f;
                // With one second or less left, the description is empty; otherwise the full
                // formatted time is shown.
                description = leftTime.TotalSeconds <= 1
                                  ? string.Empty
                                  : FormatHelper.GetDateTimeString(leftTime,
                                                                        DateFormatModes.Full);
                // totalLeftSeconds is set only in this branch; the count-based branch leaves it
                // null.
                totalLeftSeconds = buildingInProgress.ConstructionInfo.LeftTime.Value.TotalSeconds;
            }
        }
    }
}
