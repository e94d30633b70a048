/*
 * Chat tabs 0 to 4: Global, Regional and three alliance tabs.
 */
namespace Assets.ViewModel.Base.Controls.MainScene
{
	//------------------------------------------------------------------
	public enum ChatTab
	{
		Global = 0,
		Regional,
		Alliance,
		AllianceMain,
		AllianceTrusted
	}
}
