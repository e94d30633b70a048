/*
 * Holds the colliders, shifting transform and drag handlers of a building's details object, and
 * applies size, offset and drag camera to them. The last camera given to UpdateDragCamera is
 * remembered, so a clicker module loaded later has its press handler taken and its drag handler
 * added and pointed at that camera.
 */
using Assets.Views.Base.Common.Buttons;
using Assets.Views.Base.Common.Cameras;
using Assets.Views.Base.Common.Managing;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using ModuleLoader = Assets.Views.Base.Common.Managing.ModuleLoader;

namespace Assets.Views.Base.Controls.MainScene.Sector.Building
{
    public class SectorBuildingDetailsComponent : MonoBehaviour
    {
        [SerializeField] protected BoxCollider Collider;
        [SerializeField] protected BoxCollider2D Collider2D;


        public DragHandler ColliderClick;
        public Transform ShiftingObject;
        public PressHandler Clicker;
        public ModuleLoader ClickerLoader;
        public List<DragHandler> DraggableHandlers;
        private DragCamera _sectorCamera;
        private void Awake()
        {
            if (ClickerLoader)
            {
                ClickerLoader.ModuleLoaded += OnLoadClicker;
            }
        }

        private void OnDestoy()
        {
            if (ClickerLoader)
            {
                ClickerLoader.ModuleLoaded -= OnLoadClicker;
            }
        }

        /// <summary>
        /// Replaces Clicker with the loaded instance's press handler; its drag handler is added to
        /// the list, and UpdateDragCamera skips null entries.
        /// </summary>
        private void OnLoadClicker()
        {
            if (!ClickerLoader || !ClickerLoader.Instance)
                return;

            var newClicker = ClickerLoader.Instance;

            Clicker = newClicker.GetComponent<PressHandler>();

            var newDragHandler = newClicker.GetComponent<DragHandler>();

            DraggableHandlers.Add(newDragHandler);

            UpdateDragCamera(_sectorCamera);

        }


        public void UpdateOffset(Vector3 offset)
        {
            if (ShiftingObject != null)
            {
                ShiftingObject.transform.localPosition = offset;
            }
        }

        /// <summary>
        /// The same size goes to whichever of the 3D and 2D colliders are set; the click handler
        /// gets x and y truncated to ints, so 120.7 by 80.2 becomes 120 by 80.
        /// </summary>
        public void SetColliderDimensions(Vector3 size)
        {
            if (Collider)
                Collider.size = size;
            
            if (Collider2D)
                Collider2D.size = size;

            if (ColliderClick)
            {
                
                ColliderClick.SetDimensions((int)size.x, (int)size.y);
            }

        }

        /// <summary>
        /// The camera is stored even when there are no handlers, for clickers that load later.
        /// </summary>
        public void UpdateDragCamera(DragCamera sectorCamera)
        {
            _sectorCamera = sectorCamera;
            if (DraggableHandlers != null && DraggableHandlers.Count>0)
            {
                foreach (var dragHandler in DraggableHandlers.Where(h => h != null))
                {
                    dragHandler.DragCamera = sectorCamera;
                }
            }
        }
    }
}
