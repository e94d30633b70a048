/*
 * Specializes the generic items controller for mine location views and their contexts, adding no
 * members.
 */
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Controls.MainScene.Map.Controls;

namespace Assets.Views.Base.Controls.MainScene.Map.Mines
{
	public class GlobalMapLocationsController : GlobalMapItemsController<GlobalMapLocationView, GlobalMapLocationContext>
	{
	}
}
