using System;
using System.Collections.Generic;
using Assets.Model.Base.Common.Collections;

namespace Assets.Model.Base.Gameplay
{
    /// <summary>
    /// Merges server snapshots into the user's state. Parts that exist are updated in place, so
    /// wrappers and UserRefs that hold them stay valid; collections keep their own instance too.
    /// </summary>
    public static class UpdatableUtils
    {
        /// <summary>
        /// Checks that T merges in place (IUpdatable of itself) and gives obj back; null is allowed.
        /// </summary>
        public static T MustBeUpdatable<T>(this T obj)
        {
            if (!typeof(IUpdatable<T>).IsAssignableFrom(typeof(T)))
                throw new InvalidOperationException(typeof(T).Name + " is not updatable in place");
            return obj;
        }

        /// <summary>
        /// Hash of a sequence in its order. Without itemHash an updatable item gives its CalcHash
        /// and any other its GetHashCode; null items and a null sequence give 0.
        /// </summary>
        public static int CalcHash<T>(this IEnumerable<T> items, Func<T, int> itemHash = null)
        {
            if (items == null) return 0;

            unchecked
            {
                int hash = 0;
                foreach (var item in items)
                {
                    int h;
                    if (itemHash != null)
                    {
                        h = itemHash(item);
                    }
                    else if (item == null)
                    {
                        h = 0;
                    }
                    else
                    {
                        var updatable = item as IUpdatable<T>;
                        h = updatable != null ? updatable.CalcHash() : item.GetHashCode();
                    }
                    hash = hash * 397 ^ h;
                }
                return hash;
            }
        }

        /// <summary>
        /// Stores value into field; true when it differed.
        /// </summary>
        public static bool Update<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            return true;
        }

        /// <summary>
        /// Merges other into target in place; a target still missing takes other as it is, and a
        /// part missing from the snapshot (null) leaves target untouched. onChanged runs when the
        /// merge changed the part's hash.
        /// </summary>
        public static void Update<T>(UserEditContext user, ref T target, T other, Action<UserEditContext> onChanged = null)
            where T : class, IUpdatable<T>
        {
            if (other == null) return;

            int before = target == null ? 0 : target.CalcHash();

            if (target == null)
            {
                target = other;
            }
            else
            {
                target.Update(user, other);
            }

            int after = target == null ? 0 : target.CalcHash();
            if (onChanged != null && before != after)
            {
                onChanged(user);
            }
        }

        /// <summary>
        /// Merges the items of other into target: matching items are updated in place, the rest of
        /// other is added and unmatched items of target are removed. The list keeps the order of
        /// other; callbacks run after the list is complete. A null other (not sent) changes nothing.
        /// </summary>
        public static void UpdateAll<T>(UserEditContext user, ref List<T> target, List<T> other, Func<T, T, bool> match,
            Action<UserEditContext, T> onAdded = null, Action<UserEditContext, T> onRemoved = null)
            where T : class, IUpdatable<T>
        {
            if (target == null) target = new List<T>();
            if (other == null) return;
            if (match == null) match = (t, o) => Equals(t, o);

            var old = new List<T>(target);
            var added = new List<T>();
            var result = new List<T>();

            foreach (var o in other)
            {
                int index = old.FindIndex(t => match(t, o));
                if (index >= 0)
                {
                    var t = old[index];
                    old.RemoveAt(index);
                    t.Update(user, o);
                    result.Add(t);
                }
                else
                {
                    result.Add(o);
                    added.Add(o);
                }
            }

            target.Clear();
            target.AddRange(result);

            Notify(user, added, onAdded);
            Notify(user, old, onRemoved);
        }

        /// <summary>
        /// As the list form, matching items by their key.
        /// </summary>
        public static void UpdateAll<T, TKey>(UserEditContext user, ref CachedList<T, TKey> target, CachedList<T, TKey> other,
            Action<UserEditContext, T> onAdded = null, Action<UserEditContext, T> onRemoved = null)
            where T : class, ICacheEntity<TKey>, IUpdatable<T>
        {
            if (target == null) target = new CachedList<T, TKey>();
            if (other == null) return;

            var old = new List<T>(target);
            var added = new List<T>();
            var result = new List<T>();

            foreach (var o in other)
            {
                var t = target.Get(o.Key);
                if (t != null)
                {
                    old.Remove(t);
                    t.Update(user, o);
                    result.Add(t);
                }
                else
                {
                    result.Add(o);
                    added.Add(o);
                }
            }

            target.Clear();
            target.AddRange(result);

            Notify(user, added, onAdded);
            Notify(user, old, onRemoved);
        }

        /// <summary>
        /// As the list form, matching items by their dictionary key.
        /// </summary>
        public static void UpdateAll<TKey, T>(UserEditContext user, ref Dictionary<TKey, T> target, Dictionary<TKey, T> other,
            Action<UserEditContext, T> onAdded = null, Action<UserEditContext, T> onRemoved = null)
            where T : class, IUpdatable<T>
        {
            if (target == null) target = new Dictionary<TKey, T>();
            if (other == null) return;

            var removed = new List<TKey>(target.Keys);
            var added = new List<T>();

            foreach (var pair in other)
            {
                T t;
                if (target.TryGetValue(pair.Key, out t) && t != null && pair.Value != null)
                {
                    t.Update(user, pair.Value);
                }
                else
                {
                    target[pair.Key] = pair.Value;
                    if (pair.Value != null) added.Add(pair.Value);
                }
                removed.Remove(pair.Key);
            }

            var removedItems = new List<T>();
            foreach (var key in removed)
            {
                var t = target[key];
                target.Remove(key);
                if (t != null) removedItems.Add(t);
            }

            Notify(user, added, onAdded);
            Notify(user, removedItems, onRemoved);
        }

        private static void Notify<T>(UserEditContext user, List<T> items, Action<UserEditContext, T> callback)
        {
            if (callback == null) return;
            foreach (var item in items)
            {
                callback(user, item);
            }
        }
    }
}
