/*
 * Base for the sector view models. Derived classes supply the building contexts, the lookups by
 * scene object id or slot, moving to a building or slot, and selector handling. This class owns
 * the shared sound and clicker child contexts. Initialize reads the animation setting once into
 * AnimationEnabled.
 */
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;

namespace Assets.ViewModel.Base.Controls.MainScene.Sector
{
    public abstract class SectorContext : RefreshableContext
    {
        protected abstract SectorBuildingContext GetTargetBuildingBySceneObject(long soId);
        protected abstract SectorBuildingContext GetTargetBuildingBySlot(int slotId);
        protected abstract IEnumerable<SectorBuildingContext> GetBuildings();

        public abstract void MoveToBuilding(long soId);
        public abstract void MoveToSlot(int slotId);

        public abstract void OnSectorMoveFinished();
        public abstract void OnSectorMoveStarted();
        public abstract void HideAllSelectors();

        #region Variables

        public readonly SectorSoundContext SectorSound = new SectorSoundContext();
        public readonly SectorClickersContext Clickers = new SectorClickersContext();
        public readonly BoolProperty AnimationEnabled = new BoolProperty();

        #endregion

        #region SectorContext

        protected override void Initialize(UserReadContext user)
        {
            AnimationEnabled.Set(GetAnimationState());
        }

        protected bool GetAnimationState()
        {
            // Every SettingState other than Disabled counts as enabled.
            return AppModel.Settings.AnimationEnabled != SettingState.Disabled;
        }

        #endregion
    }
}
