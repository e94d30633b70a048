/*
 * Mirrors a bound Collection as child GameObjects cloned from Template, each holding its item's
 * context in an ItemDataContext. Bind subscribes to the collection's insert, remove, clear and
 * range-insert events and replays existing items as inserts; Unbind unsubscribes and clears. A
 * child's collection position is kept only in its name, an invariant-culture integer, which the
 * handlers parse to find and renumber children. Removed and cleared children are deactivated into
 * a pool and reused before new clones are made.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.NGUI.Extensions.Bindings.UI.Activity;
using Assets.Views.Base.Common.Managing;
using UnityEngine;

using Assets.Dependencies.Logging;

namespace Assets.Views.NGUI.Extensions.Bindings.Collections
{
	/// <summary>
	/// блок, который создаёт дочерние контексты на каждый элемент списка
	/// если место положения отличается от Binding.gameObject, нужно переопределить AnchorTarget
	/// </summary>
	[Serializable]
	[AddComponentMenu("Braredex/Binding/CollectionSourceBinding")]
	public class CollectionSourceBinding : Binding
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Событие вызывается после инициализации элемента
		/// </summary>
		public event Action<GameObject> OnInitItem;
		/// <summary>
		/// Raised after single inserts, removals and range inserts, not after clears.
		/// </summary>
		public event Action OnCollectionChange;

		/// <summary>
		/// Active children in the order they were taken or created, not in collection order;
		/// positions live in their names.
		/// </summary>
		private readonly List<GameObject> _currentGameObjects = new List<GameObject>();
		/// <summary>
		/// Deactivated children waiting for reuse; the oldest is reused first.
		/// </summary>
		private readonly List<GameObject> _inactiveGameObjects = new List<GameObject>();

		[SerializeField]
		public GameObject Template;

		protected Collection Collection;

		public enum ItemsAnchorType {
			None,
			// элементы в горизонтальном контейнере
			Horizontal,
			//элементы в вертикальном контейнере
			Vertical,
		}

		[SerializeField]
		public ItemsAnchorType AnchorType = ItemsAnchorType.None;

	    public UIRect.AnchorUpdate AnchorUpdate = UIRect.AnchorUpdate.OnUpdate;

		/// <summary>
		/// Виджет к которому анкорятся все элементы списка
		/// </summary>
		protected virtual Transform AnchorTarget { get { return transform; } }

		protected override void OnAwake()
		{
			if (this.Template == null)
			{
				Log.WarnFormat("CollectionSourceBinding: Name=[{0}] - Template == null", this.gameObject.name);
			}
		}

		protected override void Bind()
		{
			Collection = FindCollection(Path) as Collection;
			if (Collection == null)
				return;

			Collection.OnItemInsert += OnItemInsert;
			Collection.OnItemRemove += OnItemRemove;
			Collection.OnItemsClear += OnItemsClear;
			Collection.OnItemsRangeInsert += OnItemsRangeInsert;
			for (var i = 0; i < Collection.Count; i++)
				OnItemInsert(i, Collection.GetBaseItem(i));
		}

		protected override void Unbind()
		{
			if (Collection == null)
				return;

			Collection.OnItemInsert -= OnItemInsert;
			Collection.OnItemRemove -= OnItemRemove;
			Collection.OnItemsClear -= OnItemsClear;
			Collection.OnItemsRangeInsert -= OnItemsRangeInsert;
			Collection = null;
			// Collection is nulled first, then the existing children are pooled through
			// OnItemsClear.
			OnItemsClear();
		}

		#region Collections handling

		protected virtual void OnItemInsert(int position, Context item)
		{
			// Example: children 0, 1, 2 with an insert at 1 become 0, 2, 3, and the new child
			// takes the name 1. Names that are not integers are left alone.
			for (var i = 0; i < _currentGameObjects.Count; i++)
			{
				var gameObject = _currentGameObjects[i];
				int id;
				if (int.TryParse(gameObject.name, out id) && id >= position)
					gameObject.name = string.Format("{0}", id + 1);
			}

			InstantiateAndInsert(item, position);

			if (OnCollectionChange != null)
				OnCollectionChange();
		}

		protected virtual void OnItemRemove(int position)
		{
			for (var i = 0; i < _currentGameObjects.Count; i++)
			{
				var gameObject = _currentGameObjects[i];
				int id;
				// Only the first child named with the removed position is pooled. Example:
				// removing 1 from 0..3 pools child 1 and renames 2 and 3 to 1 and 2.
				if (int.TryParse(gameObject.name, out id) && id == position)
				{
					gameObject.SetActive(false);
					_currentGameObjects.RemoveAt(i);
					_inactiveGameObjects.Add(gameObject);
					break;
				}
			}

			for (var i = 0; i < _currentGameObjects.Count; i++)
			{
				var gameObject = _currentGameObjects[i];
				if (gameObject == null)
					continue;

				int id;
				if (int.TryParse(gameObject.name, out id) && id > position)
					gameObject.name = string.Format("{0}", id - 1);
			}

			if (OnCollectionChange != null)
				OnCollectionChange();
		}

		/// <summary>
		/// Shifts existing names by the number of inserted items, then
		/// inserts each item at consecutive indices starting at position.
		/// </summary>
		protected virtual void OnItemsRangeInsert(int position, IEnumerable<IContext> insertedItems)
		{
			// Materialised so the count is known before renaming and the sequence is read once.
			// Example: inserting two items at 1 into 0, 1, 2 renames 1 and 2 to 3 and 4, then
			// creates 1 and 2.
			var items = insertedItems.ToList();
			for (var i = 0; i < _currentGameObjects.Count; i++)
			{
				var gameObject = _currentGameObjects[i];
				int id;
				if (int.TryParse(gameObject.name, out id) && id >= position)
					gameObject.name = string.Format("{0}", id + items.Count);
			}

			foreach (var item in items)
				InstantiateAndInsert(item, position++);

			if (OnCollectionChange != null)
				OnCollectionChange();
		}

		protected virtual void OnItemsClear()
		{
			for (var i = 0; i < _currentGameObjects.Count; i++)
			{
				if (!_currentGameObjects[i])
					continue;

				_currentGameObjects[i].SetActive(false);
				_inactiveGameObjects.Add(_currentGameObjects[i]);									
			}
			_currentGameObjects.Clear();			
		}

		#endregion

		#region Instantiate and init

		protected virtual void InstantiateAndInsert(IContext itemContext, int index)
		{
			// The check comes before the pool, so a missing Template throws even when pooled
			// objects exist; OnAwake only logs it.
			if (Template == null)
				throw new NullReferenceException(string.Format("Name=[{0}] - Template == null", gameObject.name));

			if (_inactiveGameObjects.Count > 0)
			{
				var instance = _inactiveGameObjects[0];				
				_currentGameObjects.Add(instance);
				_inactiveGameObjects.RemoveAt(0);
				// A pooled object is initialised while still inactive and switched on only
				// afterwards.
				InitItem(instance, itemContext, index);
				instance.SetActive(true);
				return;
			}

			// A new clone is initialised inside the callback passed to AddChildWithInit.
			var t = gameObject.AddChildWithInit(Template, (GameObject instance) =>
			{
				if (instance == null)
					throw new InvalidOperationException(string.Format("Name=[{0}] - Can't instantiate", gameObject.name));

				InitItem(instance, itemContext, index);

			}, false);
			_currentGameObjects.Add(t);
		}

		private void InitItem(GameObject item, IContext itemContext, int index)
		{
			// The name carries the position that the collection handlers parse back.
			item.name = index.ToString(CultureInfo.InvariantCulture);
			item.transform.parent = gameObject.transform;
			item.transform.localScale = Vector3.one;
			item.transform.localPosition = Vector3.back;
			SetChildAnchors(item);

			var dataContext = item.GetOrAddComponent<ItemDataContext>();

			dataContext.SetContext(itemContext);

			dataContext.Index = index;

			var dragBehaviours = item.GetComponentsInChildren<UIDragObject>();
			foreach (var t in dragBehaviours)
			{
				// Drag components without a target are pointed at this list object.
				if (t.target == null)
					t.target = gameObject.transform;
			}

			var parentVisibilityBinding = gameObject.GetComponentInParent<IVisibilityBinding> ();

			var bindings = item.GetComponentsInChildren<IVisibilityBinding>();
			foreach (var binding in bindings) 
			{
				binding.InvalidateParent();
			}

			// The child is shown only if there is no enclosing visibility binding or that binding
			// is visible.
			bool isVisible = parentVisibilityBinding == null || parentVisibilityBinding.Visible;
			NguiVisibilityControl.SetVisible(item, isVisible);

			if (OnInitItem != null)
				OnInitItem(item);
		}

		protected virtual void SetChildAnchors(GameObject item) {
			if (item == null)
				return;
			var widget = item.GetComponent<UIWidget>();

			if (widget == null) {
				return;
			}

			widget.updateAnchors = AnchorUpdate;
			// Horizontal anchors the item's left and right edges to AnchorTarget, Vertical its top
			// and bottom, and None detaches all four; ResetAnchors then applies the change.
			switch (AnchorType)
			{
				case ItemsAnchorType.Horizontal:
					widget.topAnchor.target = null;
					widget.bottomAnchor.target = null;
					widget.leftAnchor.target = AnchorTarget;
					widget.rightAnchor.target = AnchorTarget;
					break;
				case ItemsAnchorType.Vertical:
					widget.topAnchor.target = AnchorTarget;
					widget.bottomAnchor.target = AnchorTarget;
					widget.leftAnchor.target = null;
					widget.rightAnchor.target = null;
					break;
				case ItemsAnchorType.None:
					widget.topAnchor.target = null;
					widget.bottomAnchor.target = null;
					widget.leftAnchor.target = null;
					widget.rightAnchor.target = null;
					break;				
			}			
			widget.ResetAnchors ();
		}

		#endregion

		public GameObject GetItemByIndex(int index)
		{
			// Indexes the active-child list, so it follows list order rather than names, and
			// returns null when out of range.
			return _currentGameObjects.ElementAtOrDefault(index);
		}
	}
}
