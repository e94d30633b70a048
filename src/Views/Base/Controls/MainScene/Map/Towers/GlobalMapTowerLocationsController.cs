/*
 * In towers mode, the map item controller uses the tower scroll view in place of the base scroll
 * view. The mode is checked on every read, so switching modes takes effect at once. Each tower
 * view refreshes its name when its context updates.
 */
using Assets.Views.Base.Controls.MainScene.Map.Controls;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base;

namespace Assets.Views.Base.Controls.MainScene.Map.Towers
{
	public class GlobalMapTowerLocationsController : GlobalMapItemsController<GlobalMapTowerLocationView, GlobalMapTowerLocationContext>
	{
		public GlobalMapScrollViewController ScrollViewTower;

		protected static bool IsTowersMode
		{
			get
			{
				return AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Value == GlobalMapContext.GlobalMapStates.Towers;
			}
		}

		public override GlobalMapScrollViewController CurrentScrollView
		{
			get { return IsTowersMode ? ScrollViewTower : base.CurrentScrollView; }
		}

		protected override void OnViewUpdated(GlobalMapTowerLocationView created, GlobalMapTowerLocationContext cx)
		{
			created.UpdateName();
		}
	}
}
