/*
 * Names each sector view object "Sector#" followed by its context's NoteId, so instances can be
 * told apart in the scene hierarchy.
 */
using Assets.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Views.Base.Controls.MainScene.Map.Sectors
{
    public class GlobalMapSectorsController : Controls.GlobalMapItemsController<GlobalMapSectorView, GlobalMapSectorContext>
    {
        protected override void OnViewUpdated(GlobalMapSectorView created, GlobalMapSectorContext cx)
        {
            created.gameObject.name = "Sector#" + cx.NoteId;
        }
    }
}
