/*
 * Records which thread is the main thread and routes work onto it through EventQueue and
 * UserEventQueue. InitOnMainThread must be called once, on the main thread, before IsCurrent,
 * CheckCurrent, DispatchOrEnqueue or TryDispatchEventQueuesOnMainThread, all of which throw until
 * then. Other threads call DispatchOrEnqueue to queue actions, and the main thread drains both
 * queues with TryDispatchEventQueuesOnMainThread.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Threading;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Events;
using JetBrains.Annotations;

namespace Assets.Model.Base.Common.Threads
{
    
    public class MainThreadManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [NotNull]
        public readonly EventQueue EventQueue = new EventQueue();
        [NotNull]
        public readonly UserEventQueue UserEventQueue = new UserEventQueue();
        private Thread _mainThread;

        public bool IsCurrent
        {
            get
            {
                if (_mainThread == null)
                    throw new InvalidOperationException("MainThread is not set");
                return _mainThread == Thread.CurrentThread;
            }
        }

        /// <summary>
        /// Before initialization this reports true, while IsCurrentSafe reports false and IsCurrent
        /// throws.
        /// </summary>
        public bool IsCurrentUnsafe
        {
            get { return _mainThread == null || _mainThread == Thread.CurrentThread; }
        }

        public bool IsCurrentSafe
        {
            get { return _mainThread != null && _mainThread == Thread.CurrentThread; }
        }

        public void CheckCurrent()
        {
            if (!IsCurrent)
                throw new InvalidOperationException("method must be called on Main Thread\r\n" + GetCallerName());
        }

        public void DispatchOrEnqueue(string tag, Action action)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            EventQueue eventQueue = EventQueue;
            if (eventQueue == null)
                throw new InvalidOperationException("MainThreadEventQueue is not initialized");

            // On the main thread the action runs at once, and any exception it throws is logged
            // and swallowed; from any other thread it is queued under the tag.
            if (!IsCurrent)
                eventQueue.Enqueue(tag, action);
            else
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Log.Error(string.Format("{0}: action thrown exception - {1}", tag, e.Message), e);
                }
            }
        }

        public void InitOnMainThread()
        {
            // A second call throws, so the recorded thread can't be replaced.
            if (_mainThread != null)
                throw new InvalidOperationException("MainThreadId is already set");
            _mainThread = Thread.CurrentThread;
        }

        public bool TryDispatchEventQueuesOnMainThread()
        {
            CheckCurrent();
            var eventQueue = EventQueue;
            // EventQueue is drained first; the return value comes only from
            // UserEventQueue.TryDispatch.
            if (eventQueue != null)
                eventQueue.Dispatch();

            var userEventQueue = UserEventQueue;
            return userEventQueue == null || userEventQueue.TryDispatch();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCallerName()
        {
            try
            {
                // Skipping one frame drops GetCallerName itself, so frame 1 is the caller's
                // caller: when CheckCurrent is called by Foo and then calls this, it reports Foo.
                // NoInlining keeps that frame count stable.
                var st = new StackTrace(1, true);
                var sf = st.GetFrame(1);
                var mb = sf.GetMethod();

                return string.Format("{0}.{1}(), line {2}", mb.DeclaringType.Name, mb.Name, sf.GetFileLineNumber());
            }
            catch
            {
                return "<stack trace failed>";
            }
        }
    }
}
