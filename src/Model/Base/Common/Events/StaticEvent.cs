/*
 * Global events keyed by argument type: each TArg gets its own copy of the nested static class,
 * and so its own pair of events. One event of the pair runs later on the main thread and the other
 * runs at once on the caller's thread. Subscribers choose which of the two they join, and the tag
 * names the handler in error logs.
 */
namespace Assets.Model.Base.Common.Events
{
    using System;

    public static class StaticEvent
    {
        public static void SubscribeAsyncOnMainThread<TArg>(string tag, Action<TArg> action)
        {
            Events<TArg>.Subscribe(tag, action, true);
        }

        public static void SubscribeSync<TArg>(string tag, Action<TArg> action)
        {
            Events<TArg>.Subscribe(tag, action, false);
        }

        public static void Unsubscribe<TArg>(Action<TArg> action)
        {
            // Removes one subscription of the action from each of the two events.
            Events<TArg>.Unsubscribe(action);
        }

        public static void DispatchEnqueue<TArg>(TArg arg)
        {
            Events<TArg>.DispatchEnqueue(arg);
        }

        private static class Events<TArg>
        {
            private static readonly EventNoExcept<TArg> MainThreadEvent = new EventNoExcept<TArg>(typeof(TArg).Name + " (main)");
            private static readonly EventNoExcept<TArg> SyncEvent = new EventNoExcept<TArg>(typeof(TArg).Name + " (sync)");

            public static void Subscribe(string tag, Action<TArg> action, bool enqueueToMainThread)
            {
                if (enqueueToMainThread)
                    MainThreadEvent.Subscribe(action, tag);
                else
                    SyncEvent.Subscribe(action, tag);
            }

            public static void Unsubscribe(Action<TArg> action)
            {
                MainThreadEvent.Unsubscribe(action);
                SyncEvent.Unsubscribe(action);
            }

            public static void DispatchEnqueue(TArg arg)
            {
                // Main-thread handlers run when the queue is next dispatched; sync handlers run
                // right now on the calling thread, before this call returns.
                MainThreadEvent.Enqueue(arg);
                SyncEvent.Dispatch(arg);
            }
        }
    }
}
