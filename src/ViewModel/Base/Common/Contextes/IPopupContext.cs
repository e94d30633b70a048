/*
 * Popup contexts that accept a close action taking a bool; the derived interface also accepts an
 * untyped state.
 */
using System;


namespace Assets.ViewModel.Base.Common.Contextes {
    public interface IPopupContext {
        void SetCloseAction(Action<bool> action);
    }


    public interface IPopupContextWithState : IPopupContext {
        void SetState(object state);
    }
}
