/*
 * Collects callbacks that need the current user and runs them later as one batch. Enqueue wraps
 * each event, with its optional argument, in an item and adds it to a set under a lock, so an
 * equal item queued again before dispatch runs only once. TryDispatch drops every pending item
 * while the model is inactive. Otherwise it reads the user, copies and clears the set under the
 * lock, and runs the copy outside it. It returns false only when the user cannot be read, and in
 * that case the items stay queued for a later call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Model.Base.Gameplay;
using Assets.Dependencies.Logging;

namespace Assets.Model.Base.Common.Events
{
    public class UserEventQueue
    {
        private readonly object _lock = new object();
        /// <summary>
        /// A set rather than a list, so equal items collapse into one; the order in which items run
        /// is not defined.
        /// </summary>
        private readonly HashSet<IItem> _items = new HashSet<IItem>();

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public bool TryDispatch()
        {
            try
            {
                // With the model inactive, pending items are thrown away and the call still counts
                // as handled.
                if (!AppModel.IsActive)
                {
                    lock (_lock)
                    {
                        if (_items != null && _items.Count > 0)
                        {
                            _items.Clear();
                        }
                    }
                    return true;
                }

                // The user context is disposed once every item in the batch has run, so items must
                // not hold on to it.
                using (var user = AppModel.TryReadUser())
                {
                    if (user == null)
                    {
                        // The queue is left untouched, so the caller can retry later and lose
                        // nothing.
                        return false;
                    }

                    HashSet<IItem> currentItems;
                    lock (_lock)
                    {
                        if (_items == null || _items.Count == 0)
                        {
                            return true;
                        }
                        // Copying and clearing under the lock, then running outside it, keeps the
                        // lock free during callbacks; an Enqueue made while the batch runs goes
                        // into the emptied set and runs on the next call.
                        currentItems = new HashSet<IItem>(_items);
                        _items.Clear();
                    }

                    foreach (var item in currentItems)
                    {
                        // If an item throws, the exception is logged below and the rest of this
                        // copy does not run; those items have already been removed from the queue.
                        item.Dispatch(user);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("TryDispatch", e);
            }
            // Exceptions are logged but still reported as true, so only a missing user makes the
            // caller retry.
            return true;
        }

        public void Reset()
        {
            lock (_lock)
            {
                _items.Clear();
            }
        }

        public void Enqueue(EventNoExcept<UserReadContext> e)
        {
            if (e == null) throw new ArgumentNullException("e");
            lock (_lock)
            {
                _items.Add(new UserEventItem(e));
            }
        }

        public void Enqueue<TArg1>(EventNoExcept<UserReadContext, TArg1> e, TArg1 arg1)
        {
            if (e == null) throw new ArgumentNullException("e");
            lock (_lock)
            {
                _items.Add(new UserEventItem<TArg1>(e, arg1));
            }
        }

        /// <summary>
        /// Item for an event without an argument; two items are equal only when they wrap the same
        /// event instance.
        /// </summary>
        private sealed class UserEventItem : IItem
        {
            private readonly EventNoExcept<UserReadContext> _event;

            public UserEventItem(EventNoExcept<UserReadContext> e)
            {
                _event = e;
            }

            public override bool Equals(object other)
            {
                if (this == other)
                {
                    return true;
                }
                var item = other as UserEventItem;
                if (item == null)
                {
                    return false;
                }
                return ReferenceEquals(_event, item._event);
            }

            public override int GetHashCode()
            {
                return _event == null ? 0 : _event.GetHashCode();
            }

            public void Dispatch(UserReadContext user)
            {
                _event.Dispatch(user);
            }

            public override string ToString()
            {
                return (_event.Tag ?? "?") + "(user)";
            }
        }

        /// <summary>
        /// Equality needs the same event instance and an equal argument: queuing the same event
        /// with 5 twice leaves one item, while 5 and 6 leave two.
        /// </summary>
        private sealed class UserEventItem<TArg1> : IItem
        {
            private readonly EventNoExcept<UserReadContext, TArg1> _event;
            private readonly TArg1 _arg1;

            public UserEventItem(EventNoExcept<UserReadContext, TArg1> e, TArg1 arg1)
            {
                _event = e;
                _arg1 = arg1;
            }

            public override bool Equals(object other)
            {
                if (this == other)
                {
                    return true;
                }
                var item = other as UserEventItem<TArg1>;
                if (item == null)
                {
                    return false;
                }
                return ReferenceEquals(_event, item._event) && EqualityComparer<TArg1>.Default.Equals(_arg1, item._arg1);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Mixes the argument hash, times 397, with the event hash; unchecked lets the
                    // multiplication wrap instead of throwing, and the hash follows the same
                    // fields as Equals.
                    return (EqualityComparer<TArg1>.Default.GetHashCode(_arg1) * 397) ^ (_event == null ? 0 : _event.GetHashCode());
                }
            }

            public void Dispatch(UserReadContext user)
            {
                _event.Dispatch(user, _arg1);
            }

            public override string ToString()
            {
                // Shows the argument's type name, not its value.
                return (_event.Tag ?? "?") + "(user, " + _arg1.GetType().Name + ")";
            }
        }

        private interface IItem
        {
            void Dispatch(UserReadContext user);
        }
    }
}
