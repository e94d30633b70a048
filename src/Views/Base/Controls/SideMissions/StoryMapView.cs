/*
 * A view typed to StoryMapContext that adds no members to BaseView.
 */
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.Views.Base.Common;
using Assets.ViewModel.Base.Forms.Radar;

namespace Assets.Views.Base.Controls.SideMissions
{
    public class StoryMapView : BaseView<StoryMapContext>
    {
    }
}
