/*
 * Presents a building's local storage on an info form: current and next-level storage limits, the
 * stored amount, fill percentage, time until full and a "stored / limit" text, plus a collect
 * action. Set stores a user reference to the scene object and marks the context dirty. Refresh
 * does a full update and RefreshOnNormalized does the repeated ones. Both resolve the object and
 * pass it to RefreshProperties. That method picks the level info that Refresh reads afterwards,
 * and caches the stored amount that OnCollectResources checks.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;


namespace Assets.ViewModel.Base.Forms.BuildingInfo
{
    public class BuildingResPerfomanceContext : RefreshableContext
    {
        public readonly ResourcesContext CurrLevelStorageLimit = new ResourcesContext();
        public readonly ResourcesContext NextLevelStorageLimit = new ResourcesContext();
        public readonly BoolProperty NextLevelStorageLimitVisibility = new BoolProperty();
        public readonly ResourcesContext ResStorageLimit = new ResourcesContext();
        public readonly ResourcesContext CurrResAmount = new ResourcesContext();
        public readonly DoubleProperty StoragePercent = new DoubleProperty();
        public readonly StringProperty LeftTimeToFillStorage = new StringProperty();
        public readonly BoolProperty IsStorageFull = new BoolProperty();
        public readonly StringProperty ProducedResources = new StringProperty();
        public readonly BoolProperty IsSteelResource = new BoolProperty();
        public readonly IntProperty ResourceId = new IntProperty();

        /// <summary>
        /// Stored by Set and resolved again under each user context, so the object is never held
        /// across contexts.
        /// </summary>
        private UserRef<SceneObject> _sceneObjectRef;
        /// <summary>
        /// Stored amount, truncated to int, from the last RefreshProperties pass that got past its
        /// early return. Zero makes OnCollectResources do nothing.
        /// </summary>
        private int _storageValue;
        /// <summary>
        /// Written by RefreshProperties. Refresh reads it right after calling that method, so the
        /// call order there matters.
        /// </summary>
        private BuildingLevelInfo _buildingLevelInfo;

        public BuildingResPerfomanceContext()
        {
            
        }

        public void Set(UserRef<SceneObject> sceneObjectRef)
        {
            _sceneObjectRef = sceneObjectRef;
            // Flags the context so the next refresh reads the new reference instead of keeping
            // values from the previous building.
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
            // With firstSet false, values are not rewritten once storage has reached its limit, so
            // the bound values stop changing while the building is full.
            RefreshProperties(sceneObject, false);
        }
        
        protected override void Refresh(UserReadContext user)
        {
            var sceneObject = _sceneObjectRef.Get(user);
            // With firstSet true, RefreshProperties writes the values even when storage is at or
            // above the limit, so a freshly shown form is never left empty.
            RefreshProperties(sceneObject, true);

            // The level info comes from the RefreshProperties call just above. If it or its limit
            // or resources are missing, the properties below keep their earlier values.
            if (_buildingLevelInfo == null || _buildingLevelInfo.LocalStorageLimit == null || _buildingLevelInfo.Resources == null)
            {
                return;
            }

            // A positive Titanite component in the storage limit marks the building as storing
            // that resource.
            IsSteelResource.Set(_buildingLevelInfo.LocalStorageLimit.Titanite > 0);
            ResourceId.Set((int)user.Resources.GetResourceTypeId(_buildingLevelInfo.LocalStorageLimit));

            // Only a positive NextLevel shows the next-level limit. A NextLevel of 0 still passes
            // the check below, but the limit it loads stays hidden.
            NextLevelStorageLimitVisibility.Set(sceneObject.NextLevel > 0);

            if (_buildingLevelInfo == null) return;
            CurrLevelStorageLimit.Set(_buildingLevelInfo.LocalStorageLimit);

            // A negative NextLevel means there is no next level. NextLevelStorageLimit then keeps
            // whatever it held before.
            if (sceneObject.NextLevel < 0) return;
            var nextLevelInfo = sceneObject.Type.BuildingInfo.GetLevelInfo(sceneObject.NextLevel);
            if (nextLevelInfo == null) return;
            NextLevelStorageLimit.Set(nextLevelInfo.LocalStorageLimit);
        }

        private void RefreshProperties(SceneObject sceneObject, bool firstSet)
        {
            if (sceneObject == null) return;

            // A building that is not yet built is described by the level it is being built to.
            var objLevel = sceneObject.IsBuilt ? sceneObject.Level : sceneObject.NextLevel;
            // Levels above the number of level infos return early. For example, with 5 level
            // infos, level 6 leaves _buildingLevelInfo as it was.
            if (objLevel > sceneObject.Type.BuildingInfo.LevelInfos.Length) return;

            _buildingLevelInfo = sceneObject.Type.BuildingInfo.GetLevelInfo(objLevel);

            // Returns when any storage data is missing. It also returns on a normalized pass once
            // stored GreaterOrEquals limit. For example, 1000 stored against a limit of 1000 keeps
            // the previous values.
            if (_buildingLevelInfo == null || sceneObject.BuildingInfo.LocalStorage == null || _buildingLevelInfo.LocalStorageLimit == null ||
                sceneObject.BuildingInfo.LocalStorage.GreaterOrEquals(_buildingLevelInfo.LocalStorageLimit) && !firstSet) return;

            ResStorageLimit.Set(_buildingLevelInfo.LocalStorageLimit);
            CurrResAmount.Set(sceneObject.BuildingInfo.LocalStorage);
            // GetAny reduces each resource set to one amount. The stored value is truncated to
            // long, giving text such as "350 / 1000".
            ProducedResources.Set(string.Format("{0} / {1}", (long)sceneObject.BuildingInfo.LocalStorage.GetAny(), _buildingLevelInfo.LocalStorageLimit.GetAny()));

            var leftTime = sceneObject.GetLocalStorageFullTime();
            var timeString = FormatHelper.GetDateTimeString(leftTime, DateFormatModes.Full, false, false, false, false);
            var storageIsFullString = Localizer.Instance.Localize("forms-buildingInfo-resourseBuilding-storageIsFull");
            // A zero remaining time from GetLocalStorageFullTime counts as full, so the localized
            // full text replaces the time string.
            LeftTimeToFillStorage.Set(leftTime != TimeSpan.Zero ? timeString : storageIsFullString);
            IsStorageFull.Set(leftTime == TimeSpan.Zero);

            // The double cast keeps the fraction. For example, 350 stored of 1000 gives 0.35.
            StoragePercent.Set((double)sceneObject.BuildingInfo.LocalStorage.GetAny() / _buildingLevelInfo.LocalStorageLimit.GetAny());
            _storageValue = (int)sceneObject.BuildingInfo.LocalStorage.GetAny();
        }

        public void OnCollectResources()
        {
            // Uses the amount cached at the last refresh rather than re-reading storage. Nothing
            // is collected when it is zero.
            if (_storageValue == 0) return;

            using (var user = AppModel.EditUser())
            {
                // Collection needs an edit context. The reference is resolved inside it, and the
                // context is disposed when the using block ends.
                user.Sector.TryClickResourceBuilding(_sceneObjectRef.Get(user));
            }
        }
    }
}
