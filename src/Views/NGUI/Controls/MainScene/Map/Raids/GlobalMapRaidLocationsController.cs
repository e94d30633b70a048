/*
 * Supplies GlobalMapRaidLocationView items for GlobalMapRaidLocationContext data through the
 * generic items controller and adds no members.
 */
using Assets.Views.NGUI.Controls.MainScene.Map.Controls;
using Assets.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Raids
{
    public class GlobalMapRaidLocationsController : GlobalMapItemsController<GlobalMapRaidLocationView, GlobalMapRaidLocationContext>
    {
    }
}
