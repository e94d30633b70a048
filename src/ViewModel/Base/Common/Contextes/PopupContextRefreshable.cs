/*
 * Refreshable counterpart of PopupContext. It uses the same injected close callback, but the state
 * is a plain field. By default, applying a state schedules a full re-subscription and refresh
 * instead of calling an abstract Set.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Common.Contextes
{
    public class PopupContextRefreshable : RefreshableContext, IPopupContext
    {
        private Action<bool> _closeAction;

        void IPopupContext.SetCloseAction(Action<bool> action)
        {
            _closeAction = action;
        }

        public void Close(bool sync)
        {
            if (_closeAction != null) _closeAction(sync);
        }

        /// <summary>
        /// Closes popup async (default)
        /// </summary>
        public virtual void ClosePopup()
        {
            Close(false);
        }
    }

    public abstract class PopupContextRefreshable<TState> : PopupContextRefreshable,
        IPopupContextWithState where TState : class
    {
        protected TState CurrentState;

        protected virtual bool NullableState => true;

        /// <summary>
        /// The untyped overload casts and forwards, so a wrong type throws InvalidCastException
        /// before anything is stored.
        /// </summary>
        public void SetState(object state)
        {
            SetState((TState) state);
        }

        public void SetState(TState state)
        {
            CurrentState = state;

            if (CurrentState == null && !NullableState)
                throw new InvalidOperationException($"{GetType()}: State is null");

            Set();
        }

        /// <summary>
        /// The default marks the context dirty and re-runs Subscribe on the next queue pass. If the
        /// context is not enabled, this does nothing.
        /// </summary>
        protected virtual void Set()
        {
            MarkAsDirtyAndResubscribe();
        }
    }
}
