/*
 * An empty view class that binds BaseView to the BattleContext view model.
 */
namespace Assets.Views.Base.Common.Animations
{
    public class BattleView : BaseView<Assets.ViewModel.Base.Controls.BattleContext>
    {
    }
}
