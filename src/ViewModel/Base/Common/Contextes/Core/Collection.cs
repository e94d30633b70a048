using System.Collections.Generic;
using System.Linq;

namespace Assets.ViewModel.Base.Common.Contextes.Core
{
	/// <summary>
	/// Untyped side of Collection&lt;T&gt;: the item events the list bindings listen to, and the
	/// IContextCollection lookups.
	/// </summary>
	public abstract class Collection : Context, IContextCollection
	{
		public delegate void ItemsChanged();

		protected readonly IntProperty CountProperty = new IntProperty();
		Dictionary<int, VariableContext<IContext>> _placeHolders;
		bool _enabled;

		public event ItemsChanged OnItemsChanged;
		public event System.Action<int, Context> OnItemInsert;
		public event System.Action<int> OnItemRemove;
		public event System.Action OnItemsClear;
		public event System.Action<int, IEnumerable<IContext>> OnItemsRangeInsert;

		public abstract int Count { get; }

		/// <summary>
		/// An out-of-range index returns null.
		/// </summary>
		public abstract Context GetBaseItem(int index);

		protected abstract IEnumerable<Context> GetBaseItems();

		public ReadProperty<int> ItemsCount
		{
			get { return CountProperty; }
		}

		IContext IContextCollection.this[int index]
		{
			get { return GetBaseItem(index); }
		}

		public override bool Enabled
		{
			get { return _enabled; }
		}

		protected override void EnableImpl()
		{
			if (_enabled) return;

			_enabled = true;
			foreach (IContext item in GetBaseItems())
				item.Enable();
		}

		protected override void DisableImpl()
		{
			if (!_enabled) return;

			_enabled = false;
			foreach (IContext item in GetBaseItems())
				item.Disable();
		}

		/// <summary>
		/// One holder per index; it follows whatever item later sits at that index.
		/// </summary>
		public VariableContext GetItemPlaceholder(int index)
		{
			if (_placeHolders == null) _placeHolders = new Dictionary<int, VariableContext<IContext>>();

			VariableContext<IContext> holder;
			if (!_placeHolders.TryGetValue(index, out holder))
			{
				holder = new VariableContext<IContext>(GetBaseItem(index));
				_placeHolders.Add(index, holder);
			}

			return holder;
		}

		/// <summary>
		/// Items joining an enabled collection are enabled; leaving items are disabled.
		/// </summary>
		protected void Attach(IContext item)
		{
			if (_enabled && item != null) item.Enable();
		}

		protected void Detach(IContext item)
		{
			if (_enabled && item != null) item.Disable();
		}

		protected void RaiseInsert(int index, Context item)
		{
			if (OnItemInsert != null) OnItemInsert(index, item);
		}

		protected void RaiseRemove(int index)
		{
			if (OnItemRemove != null) OnItemRemove(index);
		}

		protected void RaiseClear()
		{
			if (OnItemsClear != null) OnItemsClear();
		}

		protected void RaiseRangeInsert(int index, IEnumerable<IContext> items)
		{
			if (OnItemsRangeInsert != null) OnItemsRangeInsert(index, items);
		}

		/// <summary>
		/// Brings the count and the index placeholders up to date, then tells the listeners.
		/// </summary>
		protected void RaiseChanged()
		{
			CountProperty.Set(Count);

			if (_placeHolders != null)
				foreach (var pair in _placeHolders.ToList())
					pair.Value.SetValue(GetBaseItem(pair.Key));

			if (OnItemsChanged != null) OnItemsChanged();
		}
	}

	/// <summary>
	/// A list of item contexts that a view shows through a collection binding.
	/// </summary>
	public class Collection<T> : Collection, IEnumerable<T> where T : Context
	{
		readonly List<T> _items = new List<T>();

		public override int Count
		{
			get { return _items.Count; }
		}

		public T this[int index]
		{
			get { return _items[index]; }
		}

		public IList<T> Items
		{
			get { return _items.AsReadOnly(); }
		}

		public override Context GetBaseItem(int index)
		{
			return index < 0 || index >= _items.Count ? null : _items[index];
		}

		protected override IEnumerable<Context> GetBaseItems()
		{
			return _items.Cast<Context>();
		}

		/// <summary>
		/// Replaces the contents; null empties the collection.
		/// </summary>
		public void Set(IEnumerable<T> items)
		{
			var list = items == null ? new List<T>() : items.ToList();

			ClearItems();
			InsertRange(list);
			RaiseChanged();
		}

		/// <summary>
		/// Each setter gets the item now at its index (null past the end) and returns the item to
		/// keep there, so items are reused in place; items past the last setter are removed.
		/// </summary>
		public void Set2(IEnumerable<System.Func<T, T>> setters)
		{
			var list = setters == null ? new List<System.Func<T, T>>() : setters.ToList();

			for (var i = 0; i < list.Count; i++)
			{
				var old = i < _items.Count ? _items[i] : null;
				var item = list[i](old);

				if (ReferenceEquals(old, item)) continue;

				if (old != null) RemoveItem(i);
				InsertItem(i, item);
			}

			while (_items.Count > list.Count)
				RemoveItem(_items.Count - 1);

			RaiseChanged();
		}

		public void Add(T item)
		{
			InsertItem(_items.Count, item);
			RaiseChanged();
		}

		public void AddRange(IEnumerable<T> items)
		{
			if (items == null) return;

			InsertRange(items.ToList());
			RaiseChanged();
		}

		public void Remove(int index)
		{
			RemoveItem(index);
			RaiseChanged();
		}

		public void Clear()
		{
			ClearItems();
			RaiseChanged();
		}

		public void Sort(System.Func<T, T, int> comparison)
		{
			var sorted = _items.ToList();
			sorted.Sort((a, b) => comparison(a, b));
			Set(sorted);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		void InsertItem(int index, T item)
		{
			_items.Insert(index, item);
			Attach(item);
			RaiseInsert(index, item);
		}

		void InsertRange(List<T> items)
		{
			if (items.Count == 0) return;

			var index = _items.Count;
			_items.AddRange(items);
			foreach (var item in items) Attach(item);
			RaiseRangeInsert(index, items.Cast<IContext>().ToList());
		}

		void RemoveItem(int index)
		{
			var item = _items[index];
			_items.RemoveAt(index);
			Detach(item);
			RaiseRemove(index);
		}

		void ClearItems()
		{
			if (_items.Count == 0) return;

			foreach (var item in _items) Detach(item);
			_items.Clear();
			RaiseClear();
		}
	}
}
