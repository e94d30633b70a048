/*
 * Presents a building's local storage on an info form: limit, stored amount, fill percentage, time
 * until full, produced-resources text, resource and bonus type ids, and current and next-level
 * limits. OnCollectResources triggers collection. Set stores the object reference and marks the
 * context dirty. Refresh writes every property, while RefreshOnNormalized rewrites only the
 * storage-derived ones. Both resolve level info through BuildingInfoHelper on each pass and share
 * RefreshProperties, which also caches the stored amount that gates collection.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;


namespace Assets.ViewModel.Base.Forms.BuildingInfo
{
    public class ResourcePerfomanceContext : RefreshableContext
    {
        public readonly ResourcesContext CurrLevelStorageLimit = new ResourcesContext();
        public readonly ResourcesContext NextLevelStorageLimit = new ResourcesContext();
        public readonly IntProperty BonusTypeId = new IntProperty();
        public readonly ResourcesContext ResStorageLimit = new ResourcesContext();
        public readonly ResourcesContext CurrResAmount = new ResourcesContext();
        public readonly DoubleProperty StoragePercent = new DoubleProperty();
        public readonly StringProperty LeftTimeToFillStorage = new StringProperty();
        public readonly BoolProperty IsStorageFull = new BoolProperty();
        public readonly StringProperty ProducedResources = new StringProperty();
        public readonly IntProperty ResourceId = new IntProperty();

        private UserRef<SceneObject> _sceneObjectRef;
        /// <summary>
        /// Stored amount truncated to int at the last RefreshProperties call. Zero blocks
        /// OnCollectResources.
        /// </summary>
        private int _storageValue;

        public ResourcePerfomanceContext()
        {
            
        }

        public void Set(UserRef<SceneObject> sceneObjectRef)
        {
            _sceneObjectRef = sceneObjectRef;
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized(user);
        }

        protected override void OnDisabled()
        {
            Subscriber.DisableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            var sceneObject = _sceneObjectRef.Get(user);
            if (sceneObject == null) return;

            var levelInfo = BuildingInfoHelper.GetBuildingLevelInfo(sceneObject);

            // A building without level info or storage data switches off its own normalized
            // notifications, so this path stops running instead of retrying.
            if (levelInfo == null || sceneObject.BuildingInfo.LocalStorage == null || levelInfo.LocalStorageLimit == null)
            {
                Subscriber.DisableOnNormalized();
                return;
            }

            RefreshProperties(sceneObject, levelInfo);
        }
        
        protected override void Refresh(UserReadContext user)
        {
            var sceneObject = _sceneObjectRef.Get(user);
            if (sceneObject == null) return;

            var buildingLevelInfo = BuildingInfoHelper.GetBuildingLevelInfo(sceneObject);
            // Same checks as the normalized path, except that notifications stay enabled and the
            // properties simply keep their earlier values.
            if (buildingLevelInfo == null || sceneObject.BuildingInfo.LocalStorage == null || buildingLevelInfo.LocalStorageLimit == null)
            {
                return;
            }

            RefreshProperties(sceneObject, buildingLevelInfo);

            // Enum results are cast to int to fit the IntProperty bindings.
            ResourceId.Set((int)user.Resources.GetResourceTypeId(buildingLevelInfo.LocalStorageLimit));
            BonusTypeId.Set((int)Common.Misc.BuildingInfoHelper.GetBuildingBonusType(sceneObject));
            CurrLevelStorageLimit.Set(buildingLevelInfo.LocalStorageLimit);

            // A negative NextLevel means there is no next level, and NextLevelStorageLimit keeps
            // its earlier value. A missing next-level info has the same effect.
            if (sceneObject.NextLevel < 0) return;
            var nextLevelInfo = sceneObject.Type.BuildingInfo.GetLevelInfo(sceneObject.NextLevel);
            if (nextLevelInfo == null) return;
            NextLevelStorageLimit.Set(nextLevelInfo.LocalStorageLimit);
        }

        /// <summary>
        /// Callers must have already checked that LocalStorage and the level's LocalStorageLimit
        /// are non-null. Only sceneObject is checked here.
        /// </summary>
        private void RefreshProperties(SceneObject sceneObject, BuildingLevelInfo buildingLevelInfo)
        {
            if (sceneObject == null) return;

            ResStorageLimit.Set(buildingLevelInfo.LocalStorageLimit);
            CurrResAmount.Set(sceneObject.BuildingInfo.LocalStorage);
            ProducedResources.Set(BuildingInfoHelper.GetProducedResourcesString(sceneObject, buildingLevelInfo));

            var leftTime = sceneObject.GetLocalStorageFullTime();
            LeftTimeToFillStorage.Set(BuildingInfoHelper.GetStorageFillingLeftTimeString(leftTime));

            // A zero remaining time is treated as a full storage.
            IsStorageFull.Set(leftTime == TimeSpan.Zero);

            // The double cast keeps the fraction. For example, 250 stored of 1000 gives 0.25.
            StoragePercent.Set((double)sceneObject.BuildingInfo.LocalStorage.GetAny() / buildingLevelInfo.LocalStorageLimit.GetAny());
            _storageValue = (int)sceneObject.BuildingInfo.LocalStorage.GetAny();
        }

        public void OnCollectResources()
        {
            // Relies on the cached amount from the last refresh. Nothing happens when it is zero.
            if (_storageValue == 0) return;

            using (var user = AppModel.EditUser())
            {
                user.Sector.TryClickResourceBuilding(_sceneObjectRef.Get(user));
            }
        }
    }
}
