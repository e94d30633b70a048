/*
 * Popup contexts built on SimpleContext. The host injects a close callback through the
 * IPopupContext interface. The generic variant holds a state in an observable property, checks it
 * against NullableState, and then passes control to the subclass's Set.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Common.Contextes
{
    public class PopupContext : SimpleContext, IPopupContext
    {
        private Action<bool> _closeAction;

        void IPopupContext.SetCloseAction(Action<bool> action)
        {
            _closeAction = action;
        }

        /// <summary>
        /// Does nothing until the host has injected a close action. sync is passed through
        /// unchanged.
        /// </summary>
        public void Close(bool sync)
        {
            if (_closeAction != null) _closeAction(sync);
        }

        public virtual void ClosePopup()
        {
            Close(false);
        }
    }

    public abstract class PopupContext<TState> : PopupContext, IPopupContextWithState where TState : class
    {
        public readonly Property<TState> PopupState = new Property<TState>(null);

        protected TState CurrentState => PopupState.Value;

        protected virtual bool NullableState => true;

        /// <summary>
        /// The state is stored before the null check, so a rejected null still ends up in
        /// PopupState. Set runs only when the check passes.
        /// </summary>
        public void SetState(object state)
        {
            PopupState.Set((TState) state);

            if (CurrentState == null && !NullableState)
                throw new InvalidOperationException($"{GetType()}: State is null");

            Set();
        }

        protected abstract void Set();
    }
}
