/*
 * Builds the main scene from the Nords sector context and the Nords auto-report context, with null
 * as the second base argument.
 */
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Nords.Controls.MainScene.Sector;

namespace Assets.ViewModel.Nords.Controls.MainScene
{
	public class NordsMainSceneContext : MainSceneContext
	{
		public NordsMainSceneContext() : base(new NordsSectorContext(), null, new NordsAutoReportOpeningContext()) { }
	}
}
