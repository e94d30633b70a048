/*
 * Two empty abstract popup bases, one simple and one refreshable, that only narrow the state type
 * to classes implementing IDeadlineState.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;

namespace Assets.ViewModel.Base.Common.Contextes
{
    public abstract class CloseByTimerPopupContext<TState> : PopupContext<TState>
        where TState : class, IDeadlineState
    {
    }

    public abstract class CloseByTimerPopupContextRefreshable<TState> : PopupContextRefreshable<TState>
        where TState : class, IDeadlineState
    {
    }
}
