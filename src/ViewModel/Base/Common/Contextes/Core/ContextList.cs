/*
 * Abstract list of child contexts: subclasses supply Count, the indexer and GetContexts. The base
 * class passes Enable and Disable on to each child, records bindings registered against the list,
 * and hands out one placeholder per requested index. RaiseUpdated, RaiseAdded and RaiseRemoved
 * fire their own event, then RaiseItemsChanged, which points each placeholder at the current item
 * before it fires OnItemsChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Assets.ViewModel.Base.Common.Contextes.Core
{
	/// <summary>
	/// A list of sub-contextes.
	/// </summary>
	public abstract class ContextList : Context, IContextCollection, IDynamicContext, IEnumerable<IContext>
	{
		/// <summary>
		/// Maps each requested index to its holder, and is created on the first request. Entries
		/// are never removed, so a holder stays tied to its index.
		/// </summary>
		Dictionary<int, VariableContext<IContext>> _placeHolders;

		#region local

		protected readonly IntProperty CountProperty = new IntProperty();
		/// <summary>
		/// Each binding is stored at most once.
		/// </summary>
		readonly List<IBinding> _dependencies = new List<IBinding>();
		bool _enabled;

		#endregion

		public abstract int Count { get; }
		public abstract IContext this[int index] { get; }

		public event Collection.ItemsChanged OnItemsChanged;
		public event ChangedDelegate Updated;
		public event ChangedDelegate Added;
		public event ChangedDelegate Removed;

		public delegate void ChangedDelegate(Dependencies.Utility.SmartIEnumerable<IContext> changed);
		
		protected abstract IEnumerable<IContext> GetContexts();

		protected ContextList()
		{
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public ReadProperty<int> ItemsCount
		{
			get
			{
				return CountProperty;
			}
		}

		public override bool Enabled
		{
			get
			{
				return _enabled;
			}
		}

		protected override void EnableImpl()
		{
			// The guard makes a repeated Enable a no-op, so children are not enabled twice. The
			// flag is set before children are visited.
			if (Enabled) return;

			_enabled = true;
			
			foreach (var context in GetContexts())
			{
				context.Enable();
			}
		}

		protected override void DisableImpl()
		{
			if (!Enabled) return;
			
			_enabled = false;
			foreach (var context in GetContexts())
			{
				context.Disable();
			}
		}

		public void AddBindingDependency(IBinding binding)
		{
			if (binding == null)
			{
				return;
			}
			
			// Duplicate check uses List.Contains, which compares each stored binding with Equals.
			if (_dependencies.Contains(binding))
			{
				return;
			}

			_dependencies.Add(binding);
		}

		/// <summary>
		/// The first request for an index reads this[index] at that moment, so the indexer must
		/// accept the index then. Later calls return the cached holder, which each items change
		/// moves to the item then at that index.
		/// </summary>
		public VariableContext GetItemPlaceholder(int index)
		{
			if (_placeHolders != null)
			{
				VariableContext<IContext> placeholder;
				if (_placeHolders.TryGetValue(index, out placeholder))
				{
					return placeholder;
				}
			}

			var item = this[index];

			var realHolder = new VariableContext<IContext>(item);

			if (_placeHolders == null)
			{
				_placeHolders = new Dictionary<int, VariableContext<IContext>>();
			}

			// Add cannot collide here because the TryGetValue lookup above has just missed this
			// index.
			_placeHolders.Add(index, realHolder);

			return realHolder;
		}

		protected void RaiseUpdated(Dependencies.Utility.SmartIEnumerable<IContext> updated)
		{
			Raise(Updated, updated);
		}
		
		protected void RaiseAdded(Dependencies.Utility.SmartIEnumerable<IContext> added)
		{
			Raise(Added, added);
		}

		protected void RaiseRemoved(Dependencies.Utility.SmartIEnumerable<IContext> removed)
		{
			Raise(Removed, removed);
		}

		private void Raise(ChangedDelegate e, Dependencies.Utility.SmartIEnumerable<IContext> updated)
		{
			if (e != null)
				e(updated);

			RaiseItemsChanged();
		}

		protected void RaiseItemsChanged()
		{
			// Iterates a copy of the dictionary, so the loop stays valid if a new placeholder is
			// added while values are being set. Placeholders are updated before OnItemsChanged
			// fires, so listeners already see the new items.
			if (_placeHolders != null)
				foreach (var pair in _placeHolders.ToList())
					pair.Value.SetValue(this[pair.Key]);

			if (OnItemsChanged != null)
			{
				OnItemsChanged();
			}
		}

		public IEnumerator<IContext> GetEnumerator()
		{
			return GetContexts().GetEnumerator();
		}
	}
}
