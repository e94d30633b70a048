/*
 * On Awake, after base setup, assigns the app-wide WaitingView model as this view's Context.
 */
using Assets.Views.Base.Common;
using Assets.ViewModel.Base;

namespace Assets.Views.NGUI.Controls.MainScene.Navigation
{
    public class WaitingViewDataContext : BaseView
    {
        protected override void Awake()
        {
            base.Awake();
            Context = AppViewModel.WaitingView;
        }
    }
}
