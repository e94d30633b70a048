/*
 * Event wrappers whose handlers receive a UserReadContext as their first argument, optionally
 * followed by one more value. Subscribe returns the inner EventNoExcept so that callers such as
 * EventSubscriber can unsubscribe through it. Enqueue hands that inner event to the main thread's
 * UserEventQueue rather than to the general EventQueue.
 */
namespace Assets.Model.Base.Common.Events
{
    using System;
    using Gameplay;

    public class UserEvent
    {
        private EventNoExcept<UserReadContext> _event;

        public UserEvent(string tag)
        {
            _event = new EventNoExcept<UserReadContext>(tag);
        }

        public EventNoExcept<UserReadContext> Subscribe(Action<UserReadContext> handler, string tag = null)
        {
            _event.Subscribe(handler, tag);
            return _event;
        }

        public void Unsubscribe(Action<UserReadContext> handler)
        {
            _event.Unsubscribe(handler);
        }

        public void Enqueue()
        {
            // No call is queued when the main thread has no UserEventQueue; unlike
            // EventNoExcept.Enqueue, this method does not first check for subscribers.
            var queue = AppModel.MainThread.UserEventQueue;
            if (queue != null)
                queue.Enqueue(_event);
        }
    }

    public class UserEvent<TArg>
    {
        private EventNoExcept<UserReadContext, TArg> _event;

        public UserEvent(string tag)
        {
            _event = new EventNoExcept<UserReadContext, TArg>(tag);
        }

        public EventNoExcept<UserReadContext, TArg> Subscribe(Action<UserReadContext, TArg> handler, string tag = null)
        {
            _event.Subscribe(handler, tag);
            return _event;
        }

        public void Unsubscribe(Action<UserReadContext, TArg> handler)
        {
            _event.Unsubscribe(handler);
        }

        public void Enqueue(TArg arg)
        {
            var queue = AppModel.MainThread.UserEventQueue;
            if (queue != null)
                queue.Enqueue(_event, arg);
        }
    }
}
