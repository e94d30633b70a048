/*
 * Deferred, batched refreshing for view-model contexts, all on the main thread. RefreshableContext
 * keeps a bit mask of pending work and puts a single RefreshImpl delegate on the shared
 * RefreshQueue. Later events only add bits to that mask. RefreshableContextQueue runs the queued
 * delegates in order with one user read context. It also runs entries added during the pass until
 * nothing is left. RefreshableContextSubscriber turns model events into mask bits through the
 * callback it was given. Unsubscribe drops those event subscriptions at once.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Base.Common.Events;
using Assets.Dependencies.Logging;
using AppModel = Assets.Model.Base.AppModel;

namespace Assets.ViewModel.Base.Common.Contextes
{
    /// <summary>
    /// Subclasses override Initialize once, Subscribe after every first refresh, Refresh for
    /// changes, and RefreshFake for runs with no user.
    /// </summary>
    public abstract class RefreshableContext : Context
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The subscriber reports events through MarkAsDirtyByEvent. Its subscriptions are removed
        /// on disable and when a re-subscribe is requested.
        /// </summary>
        protected RefreshableContextSubscriber Subscriber;

        private bool _initialized;
        private bool _enabled;
        private readonly ContextChildren _children;

        /// <summary>
        /// A non-zero mask means a RefreshImpl for this context is already queued or about to run.
        /// EnqueueRefresh depends on this to avoid double queuing.
        /// </summary>
        private RefreshableMask _mask;
        /// <summary>
        /// Fake mode is entered when the first refresh finds no user and the context was never
        /// initialized. While it holds, refreshes go to RefreshFake.
        /// </summary>
        private bool _fakeMode;

        protected RefreshableContext()
        {
            Subscriber = new RefreshableContextSubscriber(MarkAsDirtyByEvent);
            _children = new ContextChildren(this);
        }

        protected virtual void Initialize(UserReadContext user)
        {
        }

        protected virtual void Subscribe(UserReadContext user)
        {
        }

        protected virtual void Refresh(UserReadContext user)
        {
        }

        protected virtual void RefreshOnNormalized(UserReadContext user)
        {
            Refresh(user);
        }

        protected virtual void RefreshFake()
        {
        }

        protected virtual void OnEnabled()
        {
        }

        protected virtual void OnDisabled()
        {
        }

        protected virtual void EnableChildren()
        {
            _children.Enable();
        }

        protected virtual void DisableChildren()
        {
            _children.Disable();
        }

        protected void MarkAsDirty()
        {
            MarkAsDirty(0, false);
        }

        protected void MarkAsDirtyAndResubscribe()
        {
            MarkAsDirty(0, true);
        }

        public sealed override bool Enabled => _enabled;

        public void DisableContext()
        {
            DisableImpl();
        }

        /// <summary>
        /// Enabling does no refresh work right away. It queues a refresh marked FirstRefresh, so
        /// Initialize and Subscribe run on the next queue pass. OnEnabled and the children still
        /// run now.
        /// </summary>
        protected sealed override void EnableImpl()
        {
            AppModel.MainThread.CheckCurrent();

            if (_enabled) return;

            _enabled = true;
            _mask = RefreshableMask.FirstRefresh;

            AppViewModel.RefreshQueue.Enqueue(RefreshImpl);

            OnEnabled();
            EnableChildren();
        }

        /// <summary>
        /// Disable tears down in the reverse order of enable. It removes the queued refresh, drops
        /// event subscriptions, disables the children, and calls OnDisabled last.
        /// </summary>
        protected sealed override void DisableImpl()
        {
            AppModel.MainThread.CheckCurrent();

            if (!_enabled) return;

            _enabled = false;

            AppViewModel.RefreshQueue.Dequeue(RefreshImpl);
            Subscriber.Unsubscribe();

            DisableChildren();
            OnDisabled();
        }

        /// <summary>
        /// A non-resubscribe call only marks data dirty. A resubscribe call drops the subscriptions
        /// now and adds FirstRefresh, so the next RefreshImpl calls Subscribe again with the
        /// current user.
        /// </summary>
        private void MarkAsDirty(RefreshableMask mask, bool resubscribe)
        {
            AppModel.MainThread.CheckCurrent();

            if (!_enabled) return;

            if (!resubscribe)
            {
                mask |= RefreshableMask.MarkAsDirty;
            }
            else
            {
                Subscriber.Unsubscribe();
                mask |= RefreshableMask.MarkAsDirty | RefreshableMask.FirstRefresh;
            }

            EnqueueRefresh(mask);
        }

        /// <summary>
        /// Entry point for subscriber events. An empty mask, or an event arriving after disable, is
        /// logged and ignored.
        /// </summary>
        private void MarkAsDirtyByEvent(RefreshableMask mask)
        {
            AppModel.MainThread.CheckCurrent();

            if (mask == 0)
            {
                Log.ErrorFormat("{0} - MarkAsDirty() is called with empty mask", GetType().Name);
                return;
            }

            if (!_enabled)
            {
                Log.ErrorFormat("{0} - MarkAsDirty() is called for disabled context by event\n" +
                                "Flag: {1}", GetType().Name, mask);
                return;
            }

            EnqueueRefresh(mask);
        }

        /// <summary>
        /// Coalesces work: while a refresh is pending, new flags are OR-ed in. For example, an
        /// EventDefault followed by an EventOnNormalized before the queue runs gives one call with
        /// both bits, and that call takes the plain Refresh path.
        /// </summary>
        private void EnqueueRefresh(RefreshableMask mask)
        {
            if (_mask != 0) _mask |= mask;
            else
            {
                _mask = mask;
                AppViewModel.RefreshQueue.Enqueue(RefreshImpl);
            }
        }

        private void RefreshImpl(UserReadContext user)
        {
            AppModel.MainThread.CheckCurrent();

            // The mask is cleared before any override runs, so a MarkAsDirty called from inside
            // Refresh queues a fresh pass.
            var mask = _mask;

            if (mask == 0)
            {
                Log.ErrorFormat("{0} - Refresh() is called but mask is empty", GetType().Name);
                return;
            }

            _mask = 0;

            // A disabled context can still be reached when its delegate was queued at enable time.
            // That case is expected only with FirstRefresh and is otherwise logged.
            if (!_enabled)
            {
                if ((mask & RefreshableMask.FirstRefresh) == 0)
                {
                    Log.ErrorFormat("{0} - Refresh() is called in disabled state " +
                                    "but mask does not contain FirstRefresh flag", GetType().Name);
                }
                return;
            }

            if ((mask & RefreshableMask.FirstRefresh) != 0)
            {
                // A null user on a context that was already initialized leaves the fake flag
                // alone. The check below then skips the refresh.
                if (user == null)
                {
                    if (!_initialized) _fakeMode = true;
                }
                else
                {
                    _fakeMode = false;

                    if (!_initialized)
                    {
                        Initialize(user);
                        _initialized = true;
                    }

                    // Subscribe runs on every FirstRefresh, so re-subscription after
                    // MarkAsDirtyAndResubscribe goes through here. Initialize runs only the first
                    // time.
                    Subscribe(user);
                }
            }

            if (_fakeMode)
            {
                RefreshFake();
                return;
            }

            if (!_initialized || user == null) return;

            // The normalization-only path is taken only when the mask is exactly
            // EventOnNormalized. Any other bit mixed in gives a full Refresh.
            if (mask == RefreshableMask.EventOnNormalized)
                RefreshOnNormalized(user);
            else
                Refresh(user);
        }
    }

    /// <summary>
    /// An ordered, duplicate-free queue of refresh delegates. The list keeps the order, and the set
    /// gives fast duplicate checks. Removed or already-run entries are nulled in place, so indices
    /// stay stable while a pass is running.
    /// </summary>
    public class RefreshableContextQueue
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        private bool _processing;

        private readonly System.Collections.Generic.List<Action<UserReadContext>>
            _refreshes = new System.Collections.Generic.List<Action<UserReadContext>>();

        private readonly System.Collections.Generic.HashSet<Action<UserReadContext>>
            _setRefreshes = new System.Collections.Generic.HashSet<Action<UserReadContext>>();

        public void Enqueue(Action<UserReadContext> refresh)
        {
            AppModel.MainThread.CheckCurrent();

            if (refresh == null) throw new ArgumentNullException(nameof(refresh));

            // A second enqueue of the same delegate nulls its old slot and appends it again, which
            // moves it to the end.
            if (!_setRefreshes.Add(refresh))
            {
                var index = _refreshes.IndexOf(refresh);

                if (index < 0)
                {
                    Log.ErrorFormat("{0}: refresh has not been found in list " +
                                    "but exists in set (must never happens)",
                        refresh.Target?.GetType().Name);
                }
                else
                {
                    _refreshes[index] = null;

                    Log.WarnFormat("{0}: double adding, refresh has been moved " +
                                   "to the end of the queue (must never happens)",
                        refresh.Target?.GetType().Name);
                }
            }

            _refreshes.Add(refresh);
        }

        public void Dequeue(Action<UserReadContext> refresh)
        {
            AppModel.MainThread.CheckCurrent();
            
            if (refresh == null) throw new ArgumentNullException(nameof(refresh));

            if (_setRefreshes.Remove(refresh))
            {
                var index = _refreshes.IndexOf(refresh);

                if (index < 0)
                {
                    Log.ErrorFormat("{0}: refresh has not been found in list on removing " +
                                    "(must never happens)",
                        refresh.Target?.GetType().Name);
                }
                else
                {
                    // The slot is nulled instead of removed, so a Dequeue during processing does
                    // not shift the indices the running loop is walking.
                    _refreshes[index] = null;
                }
            }
        }

        public void Refresh()
        {
            Refresh(false);
        }

        public bool TryRefresh()
        {
            return Refresh(true);
        }

        /// <summary>
        /// Returns false only in try mode when the user context cannot be locked. In that case
        /// nothing runs and the queue is kept. Every other outcome returns true, including caught
        /// errors.
        /// </summary>
        private bool Refresh(bool tryLockUserContext)
        {
            try
            {
                AppModel.MainThread.CheckCurrent();

                if (_refreshes.Count == 0) return true;

                // Guards against re-entry: a Refresh started from inside a refresh delegate is
                // logged and returns at once.
                if (_processing)
                {
                    Log.Warn("Refresh is called but queue is already under processing");
                    return true;
                }

                _processing = true;

                UserReadContext user;

                // With an inactive model, the delegates run with a null user, which sends contexts
                // into their fake or skip paths. A null resource in using is allowed and is simply
                // not disposed.
                if (!AppModel.IsActive) user = null;
                else if (!tryLockUserContext) user = AppModel.ReadUser();
                else
                {
                    user = AppModel.TryReadUser();
                    if (user == null)
                    {
                        _processing = false;
                        return false;
                    }
                }

                using (user)
                {
                    while (true)
                    {
                        // Each pass covers only the entries present at its start. Example: with 3
                        // entries, if the second enqueues X, the list grows to 4. The counts then
                        // differ, so the first 3 are removed and the loop runs again on [X].
                        var count = _refreshes.Count;

                        for (var i = 0; i < count; i++)
                        {
                            var refresh = _refreshes[i];
                            if (refresh == null) continue;

                            // The entry is taken off both collections before the call, so the
                            // delegate can re-enqueue itself as a new entry instead of hitting the
                            // duplicate path.
                            _setRefreshes.Remove(refresh);
                            _refreshes[i] = null;

                            try
                            {
                                refresh(user);
                            }
                            catch (Exception e)
                            {
                                // A failing delegate is logged, and the rest of the pass goes on.
                                Log.Error("Refresh error: " + e.Message, e);
                            }
                        }

                        if (count == _refreshes.Count)
                        {
                            _refreshes.Clear();
                            break;
                        }

                        _refreshes.RemoveRange(0, count);
                        Log.InfoFormat("{0} refreshes have been added during processing", _refreshes.Count);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("REFRESH ERROR: " + e.Message, e);
            }

            _processing = false;
            return true;
        }
    }

    /// <summary>
    /// Subscribes to model events on behalf of one context and turns each firing into a mask bit.
    /// Normalization ticks give EventOnNormalized, and every other event gives EventDefault.
    /// Regular events go through an EventSubscriber, but the normalization event is held separately
    /// so it can be subscribed at most once.
    /// </summary>
    public class RefreshableContextSubscriber
    {
        private readonly Action<RefreshableMask> _markAsDirty;
        private readonly Action<UserReadContext> _markAsDirtyOnNormalized;
        private readonly Action _markAsDirtyOnOther;
        private readonly EventSubscriber _subscriber;
        private UserEvent _onUserNormalized;

        public RefreshableContextSubscriber(Action<RefreshableMask> markAsDirty)
        {
            if (markAsDirty == null) throw new ArgumentNullException(nameof(markAsDirty));

            _subscriber = new EventSubscriber();
            _markAsDirty = markAsDirty;
            _markAsDirtyOnNormalized = u => _markAsDirty(RefreshableMask.EventOnNormalized);
            _markAsDirtyOnOther = () => _markAsDirty(RefreshableMask.EventDefault);
        }

        public void Unsubscribe()
        {
            _subscriber.Unsubscribe();
            DisableOnNormalized();
        }

        /// <summary>
        /// Does nothing if a normalization subscription already exists. The user read context is
        /// disposed after the call, but the event reference is kept so that it can be unsubscribed
        /// later.
        /// </summary>
        public void EnableOnNormalized()
        {
            if (_onUserNormalized != null) return;

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                _onUserNormalized = user.Normalization.OnNormalized;
                _onUserNormalized.Subscribe(_markAsDirtyOnNormalized);
            }
        }

        public void EnableOnNormalized(UserReadContext user)
        {
            if (_onUserNormalized != null) return;

            _onUserNormalized = user.Normalization.OnNormalized;
            _onUserNormalized.Subscribe(_markAsDirtyOnNormalized);
        }

        /// <summary>
        /// Normalization ticks (through the given user, or the current one when null) and the
        /// event, the latter only when the mask passes its argument.
        /// </summary>
        public void EnableOnNormalized<TArg>(UserEvent<TArg> e, Func<TArg, bool> mask, UserReadContext user)
        {
            if (user != null) EnableOnNormalized(user);
            else EnableOnNormalized();
            _subscriber.Subscribe<TArg>(e, (u, a) => { if (mask(a)) _markAsDirtyOnOther(); });
        }

        public void DisableOnNormalized()
        {
            if (_onUserNormalized == null) return;

            _onUserNormalized.Unsubscribe(_markAsDirtyOnNormalized);
            _onUserNormalized = null;
        }

        public void Enable(EventNoExcept e)
        {
            _subscriber.Subscribe(e, () => _markAsDirtyOnOther());
        }

        public void Enable<TArg0>(EventNoExcept<TArg0> e)
        {
            _subscriber.Subscribe<TArg0>(e, a => _markAsDirtyOnOther());
        }

        /// <summary>
        /// Marks dirty only when the event argument equals arg0 under the type's default equality
        /// comparer.
        /// </summary>
        public void Enable<TArg0>(EventNoExcept<TArg0> e, TArg0 arg0)
        {
            _subscriber.Subscribe<TArg0>(e, 
                a => { if (System.Collections.Generic.EqualityComparer<TArg0>.Default.Equals(a, arg0)) _markAsDirtyOnOther(); });
        }

        public void Enable<TArg0>(EventNoExcept<TArg0> e, Func<TArg0, bool> pred)
        {
            _subscriber.Subscribe<TArg0>(e, 
                a => { if (pred(a)) _markAsDirtyOnOther(); });
        }

        public void Enable<TArg0, TArg1>(EventNoExcept<TArg0, TArg1> e)
        {
            _subscriber.Subscribe<TArg0, TArg1>(e, (a0, a1) => _markAsDirtyOnOther());
        }

        public void Enable<TArg0, TArg1>(EventNoExcept<TArg0, TArg1> e, Func<TArg0, TArg1, bool> pred)
        {
            _subscriber.Subscribe<TArg0, TArg1>(e, 
                (a0, a1) => { if (pred(a0, a1)) _markAsDirtyOnOther(); });
        }

        public void Enable<TArg>(string tag = null)
        {
            _subscriber.Subscribe<TArg>(tag, a => _markAsDirtyOnOther());
        }

        public void Enable<TArg>(Func<TArg, bool> pred, string tag = null)
        {
            _subscriber.Subscribe<TArg>(tag,
                a => { if (pred(a)) _markAsDirtyOnOther(); });
        }

        public void Enable(UserEvent e)
        {
            _subscriber.Subscribe(e, u => _markAsDirtyOnOther());
        }

        public void Enable<TArg>(UserEvent<TArg> e)
        {
            _subscriber.Subscribe<TArg>(e, (u, a) => _markAsDirtyOnOther());
        }

        public void Enable<TArg>(UserEvent<TArg> e, TArg arg)
        {
            _subscriber.Subscribe<TArg>(e, (u, a) =>
            {
                if (System.Collections.Generic.EqualityComparer<TArg>.Default.Equals(a, arg)) _markAsDirtyOnOther();
            });
        }

        public void Enable<TArg>(UserEvent<TArg> e, Func<TArg, bool> pred)
        {
            _subscriber.Subscribe<TArg>(e, (u, a) => { if (pred(a)) _markAsDirtyOnOther(); });
        }
    }
}
