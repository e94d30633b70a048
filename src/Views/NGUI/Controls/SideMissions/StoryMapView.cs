/*
 * Form view bound to a StoryMapContext; all of its behaviour comes from BaseView.
 */
using Assets.ViewModel.Base.Forms.Radar;

namespace Assets.Views.NGUI.Controls.SideMissions
{
    public class StoryMapView : Base.Common.BaseView<StoryMapContext>
    {
    }

}
