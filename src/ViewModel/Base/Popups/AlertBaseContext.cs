/*
 * Abstract base for alert popups that have a message, up to three button captions and a cancel
 * flag. Derived classes decide what each button click and a cancel request do.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups
{
    public abstract class AlertBaseContext<TState> : PopupContext<TState> where TState : class
    {
        public readonly BoolProperty IsCancellable = new BoolProperty();
        public readonly StringProperty Message = new StringProperty();
        public readonly StringProperty FirstButtonText = new StringProperty();
        public readonly StringProperty SecondButtonText = new StringProperty();
        public readonly StringProperty ThirdButtonText = new StringProperty();

        public abstract void CancelAlert();

        public abstract void FirstButtonClickCallback();
        public abstract void SecondButtonClickCallback();
        public abstract void ThirdButtonClickCallback();
    }
}
