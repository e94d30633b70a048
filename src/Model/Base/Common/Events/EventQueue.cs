/*
 * Collects work for a single consumer to run later. Callers on any thread add actions under a
 * lock, and Dispatch takes all pending actions and runs them in the order they were added. The
 * EventNoExcept overloads queue a call to that event's Dispatch with the given arguments. The
 * tagged overloads wrap the action so its exception is logged with the tag instead of escaping.
 * Actions added while Dispatch is running wait for the next Dispatch.
 */
namespace Assets.Model.Base.Common.Events
{
    using System;
    using Assets.Dependencies.Logging;
    using System.Collections.Generic;

    public class EventQueue : Data.IEventQueue
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly object _lock = new object();
        /// <summary>
        /// Replaced rather than cleared on each Dispatch, and only touched while _lock is held.
        /// </summary>
        private List<Action> _actions = new List<Action>();

        public void Dispatch()
        {
            try
            {
                List<Action> actions;
                lock (_lock)
                {
                    if ((_actions == null) || (_actions.Count == 0))
                        return;

                    // The list is swapped under the lock and run outside it, so enqueuing from
                    // other threads or from a running action never blocks on, or alters, the batch
                    // being run.
                    actions = _actions;
                    _actions = new List<Action>(); // switch to a new list
                }

                // dispatch safely: actions could enqueue another actions
                for (var i = 0; i < actions.Count; i++)
                {
                    // Example: A and B are queued and A enqueues C while running; this call runs A
                    // and B, and C runs on the next Dispatch.
                    var action = actions[i];
                    action();
                }
            }
            catch (Exception e)
            {
                // An exception that escapes an action ends this call; the rest of the batch has
                // already been taken from the queue and is not run again.
                Log.Error(nameof(Dispatch), e);
            }
        }

        public void Enqueue(EventNoExcept e)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));

            // Only the event is checked for null; whether it has any handlers is decided when the
            // queued Dispatch runs.
            lock (_lock)
                _actions.Add(e.Dispatch);
        }

        public void Enqueue<TArg0>(EventNoExcept<TArg0> e, TArg0 arg0)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));

            lock (_lock)
                _actions.Add(() => e.Dispatch(arg0));
        }

        public void Enqueue<TArg0, TArg1>(EventNoExcept<TArg0, TArg1> e, TArg0 arg0, TArg1 arg1)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));

            lock (_lock)
                _actions.Add(() => e.Dispatch(arg0, arg1));
        }

        public void Enqueue(string tag, Action a)
        {
            if (a == null)
                throw new ArgumentNullException(nameof(a));

            // The wrapper catches the action's exception and logs it with the tag, so it never
            // reaches the catch in Dispatch and later actions in the batch still run.
            lock (_lock)
                _actions.Add(() =>
                {
                    try
                    {
                        a();
                    }
                    catch (Exception e)
                    {
                        LogActionError(tag, e);
                    }
                });
        }

        public void Enqueue<TArg0>(string tag, Action<TArg0> a, TArg0 arg0)
        {
            if (a == null)
                throw new ArgumentNullException(nameof(a));

            lock (_lock)
                _actions.Add(() =>
                {
                    try
                    {
                        a(arg0);
                    }
                    catch (Exception e)
                    {
                        LogActionError(tag, e);
                    }
                });
        }

        public void Enqueue<TArg0, TArg1>(string tag, Action<TArg0, TArg1> a, TArg0 arg0, TArg1 arg1)
        {
            if (a == null)
                throw new ArgumentNullException(nameof(a));

            lock (_lock)
                _actions.Add(() =>
                {
                    try
                    {
                        a(arg0, arg1);
                    }
                    catch (Exception e)
                    {
                        LogActionError(tag, e);
                    }
                });
        }

        public void Enqueue<TArg0, TArg1, TArg2>(string tag, Action<TArg0, TArg1, TArg2> a, TArg0 arg0, TArg1 arg1, TArg2 arg2)
        {
            if (a == null)
                throw new ArgumentNullException(nameof(a));

            lock (_lock)
                _actions.Add(() =>
                {
                    try
                    {
                        a(arg0, arg1, arg2);
                    }
                    catch (Exception e)
                    {
                        LogActionError(tag, e);
                    }
                });
        }

        public void Enqueue<TArg0, TArg1, TArg2, TArg3>(string tag, Action<TArg0, TArg1, TArg2, TArg3> a, TArg0 arg0, TArg1 arg1, TArg2 arg2, TArg3 arg3)
        {
            if (a == null)
                throw new ArgumentNullException(nameof(a));

            lock (_lock)
                _actions.Add(() =>
                {
                    try
                    {
                        a(arg0, arg1, arg2, arg3);
                    }
                    catch (Exception e)
                    {
                        LogActionError(tag, e);
                    }
                });
        }

        private static void LogActionError(string tag, Exception e)
        {
            // Shared by every tagged overload; the tag may be null.
            Log.Error($"{tag}: action thrown exception - {e.Message}", e);
        }
    }
}
