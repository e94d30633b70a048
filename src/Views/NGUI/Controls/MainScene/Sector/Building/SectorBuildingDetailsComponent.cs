/*
 * Per-building details object that sizes its colliders and click area, shifts its offset child,
 * and hands the sector's DragCamera to its drag handlers. A ModuleLoader can supply the clicker
 * later. When it reports loading, the loaded object's PressHandler replaces Clicker, its
 * DragHandler joins the list, and the last camera given to UpdateDragCamera is applied again so
 * the new handler receives it too.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Managing;
using Assets.Views.NGUI.Extensions.Buttons;
using Assets.Views.NGUI.Extensions.Cameras;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Sector.Building
{
    public class SectorBuildingDetailsComponent : MonoBehaviour
    {
        [SerializeField]
        protected BoxCollider Collider;
        [SerializeField]
        protected BoxCollider2D Collider2D;
        public DragHandler ColliderClick;
        public Transform ShiftingObject;
        public PressHandler Clicker;
        public ModuleLoader ClickerLoader;
        public List<DragHandler> DraggableHandlers;

        private DragCamera _sectorCamera;

        protected void Awake()
        {
            if (ClickerLoader)
            {
                ClickerLoader.ModuleLoaded += OnLoadClicker;
            }
        }

        protected void OnDestroy()
        {
            if (ClickerLoader)
            {
                ClickerLoader.ModuleLoaded -= OnLoadClicker;
            }
        }

        /// <summary>
        /// If the module loads before any UpdateDragCamera call, the stored camera is still null
        /// and handlers get null. A loaded object without a DragHandler adds a null entry, which
        /// UpdateDragCamera skips.
        /// </summary>
        private void OnLoadClicker()
        {
            if (!ClickerLoader || !ClickerLoader.Instance)
            {
                return;
            }
            var clickerGo = ClickerLoader.Instance;
            Clicker = clickerGo.GetComponent<PressHandler>();
            var additionalDraggableHandler = clickerGo.GetComponent<DragHandler>();
            DraggableHandlers.Add(additionalDraggableHandler);
            UpdateDragCamera(_sectorCamera);
        }

        public void UpdateOffset(Vector3 offset)
        {
            if (ShiftingObject != null)
            {
                ShiftingObject.transform.localPosition = offset;
            }
        }

        public void SetColliderDimensions(Vector3 size)
        {
            if (Collider)
            {
                Collider.size = size;
            }
            if (Collider2D)
            {
                Collider2D.size = size;
            }
            if (ColliderClick)
            {
                // The click area takes whole units by truncation; for example, 12.9 by 4.2 becomes
                // 12 by 4.
                ColliderClick.SetDimensions((int)(size.x), (int)(size.y));
            }
        }

        public void UpdateDragCamera(DragCamera sectorCamera)
        {
            _sectorCamera = sectorCamera;
            if (DraggableHandlers != null && DraggableHandlers.Count > 0)
            {
                foreach (var handler in DraggableHandlers.Where(h => h != null))
                {
                    handler.DragCamera = sectorCamera;
                }
            }
        } 
    }
}
