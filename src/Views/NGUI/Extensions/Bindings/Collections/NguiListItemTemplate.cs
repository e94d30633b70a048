/*
 * Creates a list row by cloning Template under this object, and sets the clone up before it is
 * returned. Nested templates are pointed back at the source Template. Drag-camera components that
 * lack a camera get DraggableCamera. An ItemDataContext is added that carries the item's context
 * and index. While SetContext runs, the row is briefly parented here.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Managing;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.Collections
{
	[AddComponentMenu("NGUI/NData/List Item Template")]
	public class NguiListItemTemplate : MonoBehaviour
	{
		public GameObject Template;
		public UIDraggableCamera DraggableCamera;

		public GameObject Instantiate(Context itemContext, int index)
		{
			// With no Template assigned there is nothing to clone, so callers receive null.
			if (Template == null) return null;

			var instance = gameObject.AddChildWithInit(Template, row =>
				{
					var items = row.GetComponentsInChildren<NguiListItemTemplate>();
					foreach (var listItemTemplate in items)
					{
						// When Unity clones an object, references to the source root are remapped
						// to the clone. This line restores such a nested template so it points at
						// the original Template again.
						if (listItemTemplate.Template == row)
							listItemTemplate.Template = Template;
					}
					if (DraggableCamera != null)
					{
						foreach (var item in row.GetComponentsInChildren<UIDragCamera>())
						{
							if (item.draggableCamera == null) item.draggableCamera = DraggableCamera;
						}
					}
					var itemContextItem = row.AddComponent<ItemDataContext>();
					row.transform.parent = transform;
					itemContextItem.SetContext(itemContext);
					row.transform.parent = null;
					itemContextItem.Index = index;

				}, false);

			return instance;
		}
	}
}
