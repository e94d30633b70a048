/*
 * Nords action panel: the generic ActionPanel bound to NordsActionPanelContext, adding nothing.
 */
using Assets.ViewModel.Nords.Controls.ActionPanel;
using Assets.Views.NGUI.Controls;

namespace Assets.Views.Nords.Controls
{
	public class NordsActionPanel : ActionPanel<NordsActionPanelContext>
	{
	}
}
