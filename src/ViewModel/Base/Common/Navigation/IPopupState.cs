/*
 * Read-only popup status: its type, whether it is modal, and whether it is open.
 */
using System;
using Assets.ViewModel.Base.Common.Misc;


namespace Assets.ViewModel.Base.Common.Navigation {
    //###################################################################
    public interface IPopupState {
        PopupType Type { get; }
        bool      IsModal { get; }
        bool      IsOpened { get; }
    }
}
