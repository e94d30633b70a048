/*
 * Main scene view whose only change is to supply a NordsMainSceneContext as its context.
 */
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Nords.Controls.MainScene;
using Assets.Views.NGUI.Controls.MainScene;

namespace Assets.Views.Nords.Controls.MainScene
{
    public class NordsMainSceneView : MainSceneView
    {
        protected override MainSceneContext GetContext()
        {
            return new NordsMainSceneContext();
        }
    }
}
