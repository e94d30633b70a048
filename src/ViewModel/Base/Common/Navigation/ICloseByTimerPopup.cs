using System;

using Assets.ViewModel.Base.Common.Misc;


namespace Assets.ViewModel.Base.Common.Navigation {
    //###################################################################
    public interface ICloseByTimerPopup : IPopupState, IPopup {
        /// <summary>
        /// Метод для открытия окна, закрывающегося по таймеру
        /// </summary>
        /// <param name="state">Состояние, реализующее IDeadlineState, по
        /// которому закрывается окно</param>
        /// <param name="closeCallback">Метод, вызываемый по закрытию окна</param>
        void Open(IDeadlineState state, Action<PopupType, bool> closeCallback);
    }

    //###################################################################
    public interface IDeadlineState {
        /// <summary>
        /// Nullable, so a state may carry no deadline. The type does not fix whether the time is
        /// local or UTC, so whoever sets it and whoever reads it must agree.
        /// </summary>
        DateTime? Deadline { get; set; }
    }
}
