using Assets.ViewModel.Nords.Controls.ActionPanel;

namespace Assets.ViewModel.Nords.Controls.ActionPanel
{
    public class NordsActionPanel : Assets.Views.Base.Controls.ActionPanel<NordsActionPanelContext>
    {
    }
}
