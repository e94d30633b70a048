/*
 * Builds one list row from the Template prefab as a child of this object and prepares it while it
 * is being added. Nested templates that point at the new row are pointed back at the prefab, and
 * drag cameras with no target get DraggableCamera. A data context then receives the item's context
 * and index. Returns null when no Template is set.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Initialization;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.Collections
{
    [Serializable]
    [AddComponentMenu("NGUI/NData/List Item Template")]
    public class NguiListItemTemplate : MonoBehaviour
    {
        public GameObject Template;
        public UIDraggableCamera DraggableCamera;

        public GameObject Instantiate(Context itemContext, int index)
        {
            if (Template == null)
            {
                return null;
            }
            var instance = gameObject.AddChildWithInit(Template, row =>
            {
                var templateTemplates = row.GetComponentsInChildren<NguiListItemTemplate>();
                foreach (var templateTemplate in templateTemplates)
                {
                    // A nested template whose reference resolves to the new row itself is pointed
                    // back at the prefab, so further rows are built from the prefab and not from
                    // this row.
                    if (templateTemplate.Template == row)
                    {
                        templateTemplate.Template = Template;
                    }
                }
                if (DraggableCamera != null)
                {
                    var dragCameras = row.GetComponentsInChildren<UIDragCamera>();
                    foreach (var dragCamera in dragCameras)
                    {
                        if (dragCamera.draggableCamera == null)
                        {
                            dragCamera.draggableCamera = DraggableCamera;
                        }
                    }
                }
                var dataContext = row.AddComponent<Core.NguiItemDataContext>();
                // The row is parented to this object only while SetContext runs, then detached
                // again before the index is set.
                row.transform.parent = transform;
                dataContext.SetContext(itemContext);
                row.transform.parent = null;
                dataContext.SetIndex(index);
            }, false);
            return instance;
        }

    }
}
