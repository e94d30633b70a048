/*
 * Events whose handlers each run inside their own try/catch, so a failing handler is logged and
 * the remaining handlers still run. Each variant keeps its subscribers in an
 * EventHandlerCollection. It can either Dispatch at once on the calling thread, or Enqueue itself
 * on the main thread's EventQueue, which later calls Dispatch with the stored arguments. Each
 * handler carries an optional tag that appears in error logs next to the event's own tag.
 */
namespace Assets.Model.Base.Common.Events
{
    using System;
    using Assets.Dependencies.Logging;
    using Gameplay;

    public abstract class EventNoExceptBase
    {
        /// <summary>
        /// Event name written first in every error log line; it may be null.
        /// </summary>
        public readonly string Tag;

        protected EventNoExceptBase(string tag)
        {
            Tag = tag;
        }

        private static readonly ILog Log = LogManager.GetLogger("EventNoExcept");

        protected void LogCall(string handlerTag, object action)
        {
        }

        protected void LogError(string handlerTag, Exception e)
        {
            // Log line format: event tag, handler tag, then the exception message, with the
            // exception itself attached.
            Log.Error($"{Tag}: handler {handlerTag} thrown exception - {e.Message}", e);
        }
    }

    public sealed class EventNoExcept : EventNoExceptBase
    {
        /// <summary>
        /// Dispatch reads handlers as a snapshot array, so subscribing or unsubscribing while a
        /// dispatch is running only affects later dispatches.
        /// </summary>
        private EventHandlerCollection<Handler> _handlers = new EventHandlerCollection<Handler>();

        public EventNoExcept(string tag = null) : base(tag) { }

        /// <summary>
        /// The same action may be subscribed more than once, and it then runs once for each
        /// subscription.
        /// </summary>
        public void Subscribe(Action action, string tag = null)
        {
            _handlers.Add(new Handler { Action = action, Tag = tag });
        }

        public void Unsubscribe(Action action)
        {
            // Matches by delegate equality and removes a single subscription; an action that is
            // not subscribed is ignored.
            _handlers.Remove(h => h.Action == action);
        }

        public void Enqueue()
        {
            var handlers = _handlers.Get();
            // Nothing is queued when there are no subscribers at this moment or when no
            // main-thread queue exists; Dispatch reads the subscriber list again when the queued
            // call runs.
            if (handlers == null)
                return;

            var queue = AppModel.MainThread.EventQueue;
            if (queue == null)
                return;

            queue.Enqueue(this);
        }

        public void Dispatch()
        {
            var handlers = _handlers.Get();
            if (handlers == null)
                return;

            // Runs on the calling thread in subscription order; an exception from one handler is
            // logged and does not stop the handlers after it.
            for (var i = 0; i < handlers.Length; i++)
            {
                var handler = handlers[i];
                var action = handler.Action;
                var tag = handler.Tag;
                try
                {
                    LogCall(tag, action);
                    action();
                }
                catch (Exception e)
                {
                    LogError(tag, e);
                }
            }
        }

        private struct Handler
        {
            public Action Action;
            public string Tag;
        }
    }

    /// <summary>
    /// One-argument variant; when enqueued, the argument is stored with the queued action and later
    /// passed to every handler.
    /// </summary>
    public sealed class EventNoExcept<TArg0> : EventNoExceptBase
    {
        private EventHandlerCollection<Handler> _handlers = new EventHandlerCollection<Handler>();

        public EventNoExcept(string tag = null) : base(tag) { }

        public void Subscribe(Action<TArg0> action, string tag = null)
        {
            _handlers.Add(new Handler { Action = action, Tag = tag });
        }

        public void Unsubscribe(Action<TArg0> action)
        {
            _handlers.Remove(h => h.Action == action);
        }

        public void Enqueue(TArg0 arg0)
        {
            var handlers = _handlers.Get();
            if (handlers == null)
                return;

            var queue = AppModel.MainThread.EventQueue;
            if (queue == null)
                return;

            queue.Enqueue(this, arg0);
        }

        public void Dispatch(TArg0 arg0)
        {
            var handlers = _handlers.Get();
            if (handlers == null)
                return;

            for (var i = 0; i < handlers.Length; i++)
            {
                var handler = handlers[i];
                var action = handler.Action;
                var tag = handler.Tag;
                try
                {
                    LogCall(tag, action);
                    action(arg0);
                }
                catch (Exception e)
                {
                    LogError(tag, e);
                }
            }
        }

        public struct Handler
        {
            public Action<TArg0> Action;
            public string Tag;
        }
    }

    /// <summary>
    /// Two-argument variant; UserEvent&lt;TArg&gt; builds on it with UserReadContext as the first
    /// argument.
    /// </summary>
    public sealed class EventNoExcept<TArg0, TArg1> : EventNoExceptBase
    {
        private EventHandlerCollection<Handler> _handlers = new EventHandlerCollection<Handler>();

        public EventNoExcept(string tag = null) : base(tag) { }

        public void Subscribe(Action<TArg0, TArg1> action, string tag = null)
        {
            _handlers.Add(new Handler { Action = action, Tag = tag });
        }

        public void Unsubscribe(Action<TArg0, TArg1> action)
        {
            _handlers.Remove(h => h.Action == action);
        }

        public void Enqueue(TArg0 arg0, TArg1 arg1)
        {
            var handlers = _handlers.Get();
            if (handlers == null)
                return;

            var queue = AppModel.MainThread.EventQueue;
            if (queue == null)
                return;

            queue.Enqueue(this, arg0, arg1);
        }

        public void Dispatch(TArg0 arg0, TArg1 arg1)
        {
            var handlers = _handlers.Get();
            if (handlers == null)
                return;

            for (var i = 0; i < handlers.Length; i++)
            {
                var handler = handlers[i];
                var action = handler.Action;
                var tag = handler.Tag;
                try
                {
                    LogCall(tag, action);
                    action(arg0, arg1);
                }
                catch (Exception e)
                {
                    LogError(tag, e);
                }
            }
        }

        private struct Handler
        {
            public Action<TArg0, TArg1> Action;
            public string Tag;
        }
    }
}
