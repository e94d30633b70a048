/*
 * Specialises GlobalMapItemsController for unit views and unit contexts, with no extra members.
 */
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Controls.MainScene.Map.Controls;

namespace Assets.Views.Base.Controls.MainScene.Map.Units
{
    public class GlobalMapUnitsController : GlobalMapItemsController<GlobalMapUnitView, GlobalMapUnitContext>
    {
    }
}
