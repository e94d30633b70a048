using Assets.ViewModel.Base;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Controls.MainScene.Navigation
{
    /// <summary>
    /// View component for controlling of waiting placeholder
    /// </summary>
    public class WaitingViewDataContext : BaseView
    {
        /// <summary>
        /// Runs base Awake first, then binds the global waiting view model as this component's
        /// context.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            //setting context
            Context = AppViewModel.WaitingView;
        }
    }
}
