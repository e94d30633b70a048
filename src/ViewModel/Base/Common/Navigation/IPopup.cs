/*
 * A popup opened with an untyped state and a callback that takes its type and a bool. It can be
 * closed directly or through TryCancel.
 */
using System;
using Assets.ViewModel.Base.Common.Misc;


namespace Assets.ViewModel.Base.Common.Navigation {
    //###################################################################
    public interface IPopup : IPopupState {
        void Open(object state, Action<PopupType, bool> closeCallback);
        void Close();
        void TryCancel();
    }
}
