/*
 * Wraps an IEnumerable<T> and keeps direct references to it when it is a List<T> or an array, so
 * Count, indexing, Contains and IndexOf can use them. Non-list sources can be materialised into a
 * cached list or array with the Force methods, and the static Make helpers build and optionally
 * force wrappers. Being a struct, each copy has its own cache fields, so forced results persist
 * only in the returned value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Dependencies.Utility
{
	public static class SmartIEnumerable
	{
		public static SmartIEnumerable<T> Make<T>(List<T> list)
		{
			return new SmartIEnumerable<T>(list);
		}

		public static SmartIEnumerable<T> Make<T>(T[] array)
		{
			return new SmartIEnumerable<T>(array);
		}

		public static SmartIEnumerable<T> MakeToArray<T>(IEnumerable<T> source)
		{
			SmartIEnumerable<T> res = new SmartIEnumerable<T>(source);
			return res.ForceToArray();
		}

		public static SmartIEnumerable<T> MakeToList<T>(IEnumerable<T> source)
		{
			SmartIEnumerable<T> res = new SmartIEnumerable<T>(source);
			return res.ForceToList();
		}
	}

	// if source type is List or array it tryes to cast
	public struct SmartIEnumerable<T> : IEnumerable<T>
	{
		#region fields

		/// <summary>
		/// Cached views of the source; either, both or neither may be set.
		/// </summary>
		T[] _array;
		List<T> _list;
		readonly IEnumerable<T> _source;

		#endregion

		public SmartIEnumerable(IEnumerable<T> source)
		{
			// should not lose casted values
			if (source is SmartIEnumerable<T>)
			{
				SmartIEnumerable<T> ie = (SmartIEnumerable<T>)source;
				this._array = ie._array;
				this._list = ie._list;
				this._source = ie._source;
			}
			else
			{
				// Each as-cast yields null unless the source is exactly that type, leaving the
				// matching cache empty.
				this._array = source as T[];
				this._list = source as List<T>;
				this._source = source;
			}
		}

		public SmartIEnumerable(List<T> list)
		{
			_list = list;
			_array = null;
			_source = list;
		}

		public SmartIEnumerable(T[] array)
		{
			_list = null;
			_array = array;
			_source = array;
		}

		#region IEnumerable implementation

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion

		public bool IsArray
		{
			get { return _array != null; }
		}

		public T[] Array
		{
			get { return _array; }
		}

		public bool IsList
		{
			get { return _list != null; }
		}

		public List<T> List
		{
			get { return _list; }
		}

		public bool IsNull
		{
			get { return _source == null; }
		}

		public bool Casted
		{
			get { return _list != null || _array != null; }
		}

		/// <summary>
		/// Only cached sources have a count; a plain enumerable throws until forced.
		/// </summary>
		public int Count
		{
			get
			{
				if (IsList) return List.Count;
				if (IsArray) return Array.Length;
				throw new InvalidOperationException("Smart ienumerable not casted");
			}
		}

		public T this[int index]
		{
			get
			{
				if (IsArray) return Array[index];
				if (IsList) return List[index];
				throw new InvalidOperationException("Smart ienumerable not casted");
			}
			// Writes go into the underlying array or list, so the caller's collection changes too.
			set
			{
				if (IsArray)
				{
					Array[index] = value;
					return;
				}
				if (IsList)
				{
					List[index] = value;
					return;
				}
				throw new InvalidOperationException("Smart ienumerable not initialized");
			}
		}

		/// <summary>
		/// Because this is a struct, the new list is stored only in this copy; callers keep the
		/// returned value, as MakeToList does.
		/// </summary>
		public SmartIEnumerable<T> ForceToList()
		{
			if (_source != null && _list == null)
				_list = _source.ToList();
			return this;
		}

		public SmartIEnumerable<T> ForceToArray()
		{
			if (_source != null && _array == null)
				_array = _source.ToArray();
			return this;
		}

		public SmartIEnumerable<T> ForceIfNotCasted()
		{
			// Materialises as a list only when neither cache exists, leaving an existing array or
			// list in place.
			if (!IsNull && !Casted)
				_list = _source.ToList();
			return this;
		}

		/// <summary>
		/// A source without a cached list or array reports false without enumerating it.
		/// </summary>
		public bool Contains(T item)
		{
			if (_list != null)
				return _list.Contains(item);
			if (_array != null)
				return System.Array.Exists(_array, t => EqualityComparer<T>.Default.Equals(t, item));
			return false;
		}

		public int IndexOf(T item)
		{
			if (_list != null)
				return _list.IndexOf(item);
			if (_array != null)
			{
				var comparer = EqualityComparer<T>.Default;
				for (int i = 0; i < _array.Length; i++)
				{
					if (comparer.Equals(_array[i], item))
						return i;
				}
			}
			return -1;
		}

		public IEnumerator<T> GetEnumerator()
		{
			// The array is preferred over the list when both are cached; a null source enumerates
			// as empty.
			if (_array != null)
				return ((IEnumerable<T>)_array).GetEnumerator();
			if (_list != null)
				return _list.GetEnumerator();
			if (_source != null)
				return _source.GetEnumerator();
			return GetEmptyEnumerator();
		}

		static IEnumerator<T> GetEmptyEnumerator()
		{
			yield break;
		}

		#region casting

		public static implicit operator SmartIEnumerable<T>(List<T> source)
		{
			return new SmartIEnumerable<T>(source);
		}

		public static implicit operator SmartIEnumerable<T>(T[] source)
		{
			return new SmartIEnumerable<T>(source);
		}

		#endregion
	}
}
