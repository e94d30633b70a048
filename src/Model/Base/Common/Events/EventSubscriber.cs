/*
 * Collects subscriptions made through it so that one Unsubscribe or Dispose call undoes them all.
 * Each Subscribe overload subscribes at once and appends the matching unsubscribe call to a
 * multicast delegate, which runs those calls in the order they were added.
 */
namespace Assets.Model.Base.Common.Events
{
    using System;
    using Model.Base.Gameplay;

    public sealed class EventSubscriber : IDisposable
    {
        /// <summary>
        /// Shared no-op start value, so _unsubscriber is never null and += always has a delegate to
        /// combine with.
        /// </summary>
        private static readonly Action Empty = () => { };

        private Action _unsubscriber = Empty;

        public void Dispose()
        {
            Unsubscribe();
        }

        public void Unsubscribe()
        {
            var unsubscriber = _unsubscriber;
            // Reset before invoking, so a second Unsubscribe or Dispose does nothing and later
            // Subscribe calls start a fresh set.
            _unsubscriber = Empty;
            unsubscriber();
        }

        public void Subscribe(EventNoExcept e, Action action)
        {
            e.Subscribe(action, null);
            _unsubscriber += () => e.Unsubscribe(action);
        }

        public void Subscribe<TArg0>(EventNoExcept<TArg0> e, Action<TArg0> action)
        {
            e.Subscribe(action, null);
            _unsubscriber += () => e.Unsubscribe(action);
        }

        public void Subscribe<TArg0, TArg1>(EventNoExcept<TArg0, TArg1> e, Action<TArg0, TArg1> action)
        {
            e.Subscribe(action, null);
            _unsubscriber += () => e.Unsubscribe(action);
        }

        public void Subscribe<TArg>(string tag, Action<TArg> action)
        {
            StaticEvent.SubscribeAsyncOnMainThread(tag, action);
            // StaticEvent.Unsubscribe removes the action from both its main-thread and its sync
            // event, so this one call covers either kind of subscription.
            _unsubscriber += () => StaticEvent.Unsubscribe(action);
        }

        public void SubscribeSync<TArg>(string tag, Action<TArg> action)
        {
            StaticEvent.SubscribeSync(tag, action);
            _unsubscriber += () => StaticEvent.Unsubscribe(action);
        }

        public void Subscribe(UserEvent e, Action<UserReadContext> action)
        {
            var innerEvent = e.Subscribe(action, null);
            // Unsubscribing goes through the inner event that UserEvent.Subscribe returns.
            _unsubscriber += () => innerEvent.Unsubscribe(action);
        }

        public void Subscribe<TArg>(UserEvent<TArg> e, Action<UserReadContext, TArg> action)
        {
            var innerEvent = e.Subscribe(action, null);
            _unsubscriber += () => innerEvent.Unsubscribe(action);
        }
    }
}
