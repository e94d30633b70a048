using Assets.ViewModel.Base.Common.Collections;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Controls.MainScene.Map.Controls;
using Assets.Views.Base.Controls.MainScene.Map.Controls.FormGlobalMap;

namespace Assets.Views.Base.Controls.MainScene.Map.Units
{
    /// <summary>
    /// Binds unit contexts to GlobalMapUnitView instances; all behaviour comes from the base
    /// controller.
    /// </summary>
    public class GlobalMapUnitsController : GlobalMapItemsController<GlobalMapUnitView, GlobalMapUnitContext>
    {
    }
}
