/*
 * Action panel view bound to NordsActionPanelContext, adding no members of its own.
 */
using Assets.ViewModel.Nords.Controls.ActionPanel;

namespace Assets.ViewModel.Nords.Controls.ActionPanel
{
    public class NordsActionPanel : Assets.Views.NGUI.Controls.ActionPanel<NordsActionPanelContext>
    {
    }
}
