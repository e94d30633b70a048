/*
 * Specializes the generic map items controller for tower location views. In towers mode it scrolls
 * with its own tower scroll view, otherwise with the base one, and it refreshes a view's name
 * whenever its context updates.
 */
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base;
using Assets.Views.NGUI.Controls.MainScene.Map.Controls;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Towers {
    public class GlobalMapTowerLocationsController:GlobalMapItemsController<GlobalMapTowerLocationView, GlobalMapTowerLocationContext> {
        public GlobalMapScrollViewController ScrollViewTower;

        /// <summary>
        /// Read on every access, so a mode switch changes CurrentScrollView at once.
        /// </summary>
        protected static bool IsTowersMode
        {
            get { return AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Value == GlobalMapContext.GlobalMapStates.Towers; }
        }

        public override GlobalMapScrollViewController CurrentScrollView
        {
            get
            {
                return IsTowersMode ? ScrollViewTower : base.CurrentScrollView;
            }
        }

        protected override void OnViewUpdated(GlobalMapTowerLocationView created, GlobalMapTowerLocationContext cx) {
            created.UpdateName();
        }
    }
}
