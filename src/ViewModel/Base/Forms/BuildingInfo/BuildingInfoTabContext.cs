using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.BuildingInfo
{
    /// <summary>
    /// The building info tab of the building forms: description, characteristics, required
    /// objects, defence controls and the upgrade or construction controls of one building.
    /// </summary>
    public class BuildingInfoTabContext : RefreshableContext
    {
        public enum Mode
        {
            Full,
            Preview,
            Shortened
        }

        /// <summary>
        /// True when the tab is the whole building info form rather than one tab of a form.
        /// </summary>
        public readonly BoolProperty IsForm = new BoolProperty();
        public readonly IntProperty ModeId = new IntProperty();
        public readonly IntProperty StateTypeId = new IntProperty();
        public readonly IntProperty ConstructionInfoTypeId = new IntProperty();
        public readonly BoolProperty DefenceButtonsVisibility = new BoolProperty();

        public readonly BuildingDescriptionContext Description = new BuildingDescriptionContext();
        public readonly BuildingCharacteristicsContext Characteristics = new BuildingCharacteristicsContext();
        public readonly RequiredObjectsContext RequiredObjects = new RequiredObjectsContext();
        public readonly DefenceBuildingControlsContext DefenceControls = new DefenceBuildingControlsContext();
        public readonly UpgradeObjectContext Upgrade = new UpgradeObjectContext();

        private UserRef<SceneObject> _objectRef;
        private UserRef<SceneObject> _currentSotRef;
        private int? _slotId;
        private Mode _mode = Mode.Full;

        /// <summary>
        /// Raised when construction or an upgrade starts from the tab's upgrade controls.
        /// </summary>
        public event Action<UserReadContext, SceneObject> OnSceneObjectConstructionStarted;

        public BuildingInfoTabContext(bool isForm = false)
        {
            IsForm.Set(isForm);
            Upgrade.OnSceneObjectConstructionStarted += RaiseConstructionStarted;
        }

        public void Set(UserRef<SceneObject> objectRef)
        {
            Set(objectRef, null, default(UserRef<SceneObject>), Mode.Full);
        }

        public void Set(UserRef<SceneObject> objectRef, int? slotId)
        {
            Set(objectRef, slotId, default(UserRef<SceneObject>), Mode.Full);
        }

        /// <summary>
        /// A built object or one under its first construction gets the upgrade controls (progress,
        /// boost, cancel); one not bought yet gets the construction controls for the slot.
        /// </summary>
        public void Set(UserRef<SceneObject> objectRef, int? slotId, UserRef<SceneObject> currentSotRef, Mode mode)
        {
            _objectRef = objectRef;
            _slotId = slotId;
            _currentSotRef = currentSotRef;
            _mode = mode;
            ModeId.Set((int) mode);

            if (!objectRef.IsNull)
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    var so = objectRef.Get(user);
                    if (so.IsBuilt || so.InProgress)
                        Upgrade.SetSceneObjectForUpgrade(objectRef);
                    else
                        Upgrade.SetSceneObjectForContruct(so.Type, slotId, currentSotRef);
                }
            }

            MarkAsDirtyAndResubscribe();
        }

        protected override void Subscribe(UserReadContext user)
        {
            if (_objectRef.IsNull)
                return;

            var so = _objectRef.Get(user);
            Subscriber.Enable(so.Buyable.OnChanged);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnLevelChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            if (_objectRef.IsNull)
                return;

            var so = _objectRef.Get(user);

            int? missingAchievementId;
            var state = BuildingInfoHelper.GetBuildingStateType(user, so, out missingAchievementId);
            StateTypeId.Set((int) state);
            ConstructionInfoTypeId.Set((int) BuildingInfoHelper.GetConstructionInfoType(so, state, _mode));
            DefenceButtonsVisibility.Set(BuildingInfoHelper.GetDefenceButtonsVisibility(so, so.Type.BuildingInfo, state));

            Description.SetDescriptionInfo(user, so);
            Characteristics.Set(user, _objectRef, state);
            // Null when nothing is missing (BuyingWrapper.GetMissingObjects): no required list then.
            if (so.Buyable.MissingObjects != null)
                RequiredObjects.Set(so);
            DefenceControls.Set(user, so);
        }

        private void RaiseConstructionStarted(UserReadContext user, SceneObject so)
        {
            if (OnSceneObjectConstructionStarted != null)
                OnSceneObjectConstructionStarted(user, so);
        }
    }
}
