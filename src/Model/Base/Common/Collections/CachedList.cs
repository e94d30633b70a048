/*
 * Keeps a list of entities in insertion order alongside a dictionary keyed by each entity's Key,
 * so that lookup by key is a hash probe while enumeration and indexing follow list order. Every
 * mutator updates both stores, and the dictionary is written first where a duplicate key can
 * throw, so a failed add leaves the list untouched. Count is read from the dictionary, so it
 * matches the list only while the two stores agree. The non-generic IList members cast to TValue
 * and forward to the typed members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Assets.Model.Base.Common.Collections
{
    public class CachedList<TValue, TKey> : IList, IList<TValue>
        where TValue : class, ICacheEntity<TKey>
    {
        /// <summary>
        /// Holds the entities in order and backs indexing, enumeration, CopyTo and AsReadOnly.
        /// </summary>
        private readonly List<TValue> _values;
        /// <summary>
        /// Maps each entity's Key to the stored instance; it rejects a second entity with an equal
        /// key.
        /// </summary>
        private readonly Dictionary<TKey, TValue> _cache;

        public CachedList()
        {
            _cache = new Dictionary<TKey, TValue>();
            _values = new List<TValue>();
        }

        public CachedList(IEnumerable<TValue> values)
            : this()
        {
            // Adding goes one by one through Add, so a duplicate key throws partway and keeps the
            // items added before it.
            AddRange(values);
        }

        #region IEnumerable

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerable

        #region IList

        int IList.Add(object value)
        {
            var typedValue = value as TValue;
            // A null value or one of another type fails the "as" cast and is rejected here, before
            // either store is touched.
            if (typedValue == null) throw new ArgumentException("value");

            Add(typedValue);
            // Add always appends, so the new item sits at the last position. For example, adding
            // to a list of 3 returns index 3.
            return Count - 1;
        }

        bool IList.Contains(object value)
        {
            var typedValue = value as TValue;
            if (typedValue == null) throw new ArgumentException("value");

            return Contains(typedValue);
        }

        int IList.IndexOf(object value)
        {
            var typedValue = value as TValue;
            if (typedValue == null) throw new ArgumentException("value");

            return IndexOf(typedValue);
        }

        void IList.Insert(int index, object value)
        {
            var typedValue = value as TValue;
            if (typedValue == null) throw new ArgumentException("value");

            Insert(index, typedValue);
        }

        void IList.Remove(object value)
        {
            var typedValue = value as TValue;
            if (typedValue == null) throw new ArgumentException("value");

            Remove(typedValue);
        }

        object IList.this[int index]
        {
            get { return this[index]; }
            set
            {
                var typedValue = value as TValue;
                if (typedValue == null) throw new ArgumentException("value");

                this[index] = typedValue;
            }
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        #endregion IList

        #region ICollection

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)_values).CopyTo(array, index);
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return ((ICollection)_values).SyncRoot; }
        }

        #endregion ICollection

        #region Querying

        /// <summary>
        /// Returns null when the key is absent, because TryGetValue leaves the out value at its
        /// default.
        /// </summary>
        public TValue Get(TKey key)
        {
            TValue value;
            _cache.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// Matches by key only, so a different instance with an equal key counts as contained. A
        /// null item throws on item.Key.
        /// </summary>
        public bool Contains(TValue item)
        {
            return _cache.ContainsKey(item.Key);
        }

        public void CopyTo(TValue[] array, int arrayIndex)
        {
            _values.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Resolves the stored instance by key, then scans the list for it, so this is linear in
        /// the list length. It returns -1 when the key is absent.
        /// </summary>
        public int IndexOf(TKey key)
        {
            var value = Get(key);
            if (value == null) return -1;

            return _values.IndexOf(value);
        }

        /// <summary>
        /// Uses the list's equality search, not the key, so an equal-keyed but different instance
        /// may give -1 while Contains returns true.
        /// </summary>
        public int IndexOf(TValue item)
        {
            return _values.IndexOf(item);
        }

        public int Count
        {
            get { return _cache.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        #endregion Querying

        public IEnumerator<TValue> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        public ReadOnlyCollection<TValue> AsReadOnly()
        {
            return _values.AsReadOnly();
        }

        public void Add(TValue item)
        {
            // The dictionary is written first, so a duplicate key throws ArgumentException before
            // the list grows.
            _cache.Add(item.Key, item);
            _values.Add(item);
        }

        public void AddRange(IEnumerable<TValue> items)
        {
            foreach (var item in items)
                Add(item);
        }

        public void Insert(int index, TValue item)
        {
            // As in Add, a duplicate key throws before the list changes. A bad index throws from
            // the list after the dictionary entry was added.
            _cache.Add(item.Key, item);
            _values.Insert(index, item);
        }

        public bool Remove(TValue item)
        {
            // Removes the instance stored under the key, not the passed object, so an equal-keyed
            // copy still removes the original.
            var key = item.Key;
            TValue exists;
            if (!_cache.TryGetValue(key, out exists))
                return false;

            var removedFromDictionary = _cache.Remove(key);
            var removedFromList = _values.Remove(exists);

            // The stores are out of step when only one removal succeeded; this is reported as
            // InvalidOperationException after both removals have run.
            if (removedFromDictionary ^ removedFromList)
                throw new InvalidOperationException();

            return removedFromDictionary;
        }

        public int RemoveAll(Predicate<TValue> predicate)
        {
            var removedCount = 0;
            // Walks backwards so that RemoveAt does not shift the indexes still to visit. For
            // example, with 4 items and matches at 1 and 3, index 3 is removed first and index 1
            // still names the same element.
            for (var i = Count - 1; i >= 0; --i)
            {
                var element = _values[i];
                if (predicate(element))
                {
                    ++removedCount;
                    RemoveAt(i);
                }
            }

            return removedCount;
        }

        public void RemoveAt(int index)
        {
            // Reads the element first to learn its key; an out-of-range index throws here before
            // any store changes.
            var element = _values[index];
            _cache.Remove(element.Key);
            _values.RemoveAt(index);
        }

        public void Clear()
        {
            _cache.Clear();
            _values.Clear();
        }

        public TValue this[int index]
        {
            get { return _values[index]; }
            set
            {
                // The dictionary entry moves to the new item's key; a key already held by another
                // item throws before either store changes.
                var prev = _values[index];
                var key = prev.Key;

                // Keys are compared with the dictionary's own comparer, so the key check agrees
                // with how the dictionary hashes.
                if (!_cache.Comparer.Equals(key, value.Key))
                {
                    _cache.Add(value.Key, value);
                    _cache.Remove(key);
                }

                _values[index] = value;
                // When the key is unchanged this overwrites the entry with the new instance;
                // otherwise it rewrites the entry just added.
                _cache[value.Key] = value;
            }
        }
    }
}
