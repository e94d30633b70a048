/*
 * Tracks the construction or upgrade progress of a building for the view. UpdateDetails checks
 * whether the building is in progress: if so, it enables the normalization subscription and pushes
 * the remaining time and progress; if not, it clears InProgress and disables that subscription.
 * RefreshOnNormalized then refreshes the progress while the building reference is set.
 * _wereInProgress remembers the last seen in-progress state, so RefreshAnimation pushes fresh
 * values only when that state flips.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms;
using UnityEngine;

namespace Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings
{
    public class SectorBuildingUpgradeableContext : SectorBuildingLeveledContext
    {
        #region Fields

        public readonly BoolProperty InProgress = new BoolProperty();
        public readonly StringProperty LeftConstructionTime = new StringProperty();
        public readonly FloatProperty LeftConstructionSeconds = new FloatProperty();
        public readonly BoolProperty ResetProgress = new BoolProperty();
        public readonly FloatProperty ProgressValue = new FloatProperty();
        /// <summary>
        /// Last seen ConstructionInfo.IsInProgress. Only RefreshAnimation updates it, and it gates
        /// the ProgressValue update in RefreshBuildingProgress.
        /// </summary>
        private bool _wereInProgress;

        #endregion

        #region overrides

        /// <summary>
        /// When the building reference is empty, the subscription is dropped instead of reading a
        /// missing building.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if(_building.IsNull)
                Subscriber.DisableOnNormalized();
            else
                RefreshBuildingProgress(_building.Get(user));
        }

        protected override void ResetDetails()
        {
            base.ResetDetails();
            InProgress.Set(false);
            Subscriber.DisableOnNormalized();
        }

        /// <summary>
        /// RefreshAnimation runs after the in-progress branch. On the first call after a state
        /// change, RefreshBuildingProgress therefore still sees the old _wereInProgress.
        /// </summary>
        protected override void UpdateDetails(UserReadContext user, SceneObject so)
        {
            base.UpdateDetails(user, so);
            if (so.InProgress)
            {
                Subscriber.EnableOnNormalized(user);
                InProgress.Set(true);
                RefreshBuildingProgress(so);
            }
            else
            {
                InProgress.Set(false);
                Subscriber.DisableOnNormalized();
            }
            ResetProgress.Set(false);
            RefreshAnimation(so);
        }

        #endregion

        #region Progress value

        /// <summary>
        /// ProgressValue holds the model progress divided by 100, and it changes only when it
        /// differs from the current value by at least 0.1. Example: stored 0.30 with progress 35
        /// differs by 0.05, so nothing changes; progress 42 differs by 0.12 and sets 0.42.
        /// </summary>
        private void RefreshBuildingProgress(SceneObject so)
        {
            var leftTime = so.ConstructionInfo.LeftTime;
            if (leftTime != null)
            {
                LeftConstructionTime.Set(leftTime.Value.GetDateTimeString(DateFormatModes.Short));
            }

            if (_wereInProgress &&
                so.ConstructionInfo.Progress != null &&
                Mathf.Abs(ProgressValue.Value - so.ConstructionInfo.Progress.Value / 100f) >= 0.1f)
            {
                ProgressValue.Set(so.ConstructionInfo.Progress.Value / 100f);
            }

        }

        /// <summary>
        /// When the in-progress state differs from the last one seen, ProgressValue and
        /// LeftConstructionSeconds are set directly from the current info, skipping the 0.1
        /// threshold. The new state is then stored. A null scene object or ConstructionInfo leaves
        /// everything unchanged.
        /// </summary>
        private void RefreshAnimation(SceneObject sceneObject)
        {
            if (sceneObject == null || sceneObject.ConstructionInfo == null)
                return;

            var finished = sceneObject.ConstructionInfo.IsInProgress;
            if (_wereInProgress != finished)
            {
                if (sceneObject.ConstructionInfo.Progress != null)
                    ProgressValue.Set(sceneObject.ConstructionInfo.Progress.Value / 100f);
                if (sceneObject.ConstructionInfo.LeftTime != null)
                    LeftConstructionSeconds.Set((float) sceneObject.ConstructionInfo.LeftTime.Value.TotalSeconds);
                _wereInProgress = finished;
            }
        }

        #endregion
    }
}
