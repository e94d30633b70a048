/*
 * Closes an open popup by itself once server UTC time passes its state's deadline. Open stores the
 * state; OnOpened reads it back and, when a deadline is set, starts a coroutine that checks each
 * frame.
 */
using System;
using System.Collections;
using Assets.Model.Base;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;

// ReSharper disable once CheckNamespace
namespace Assets.Views.Base.Common
{
    /// <summary>
    /// Popup that closes by itself once the deadline of its state (server time, UTC) has passed.
    /// </summary>
    public abstract class CloseByTimerPopup<TContext> : Popup<TContext>, ICloseByTimerPopup where TContext : IContext, new()
    {
        public void Open(IDeadlineState state, Action<PopupType, bool> closeCallback)
        {
            // The object cast selects the other Open overload; without it, this call would resolve
            // to this method again.
            Open((object) state, closeCallback);
        }

        protected override void OnOpened()
        {
            base.OnOpened();

            var state = OpenState as IDeadlineState;
            if (state != null && state.Deadline != null)
                StartCoroutine(CloseOnDeadline(state.Deadline.Value));
        }

        private IEnumerator CloseOnDeadline(DateTime deadline)
        {
            while (IsOpened && AppModel.ServerTime.UtcNow < deadline)
                yield return null;

            // The loop also ends if the popup was closed another way, so close only while it is
            // still open.
            if (IsOpened)
                RequestClose(false);
        }
    }
}
