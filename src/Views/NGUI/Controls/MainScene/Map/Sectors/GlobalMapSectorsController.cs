/*
 * Manages sector views through the generic items controller, naming each updated view's GameObject
 * "Sector#" followed by its NoteId.
 */
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.NGUI.Controls.MainScene.Map.Controls;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Sectors
{
  public class GlobalMapSectorsController : GlobalMapItemsController<GlobalMapSectorView, GlobalMapSectorContext>
  {
    protected override void OnViewUpdated(GlobalMapSectorView created, GlobalMapSectorContext cx)
    {
      created.gameObject.name = "Sector#" + cx.NoteId;
    }
  }
}
