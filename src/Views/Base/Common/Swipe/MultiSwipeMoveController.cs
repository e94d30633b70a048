/*
 * Scrolls a row of items laid out by a LineLayout so that one selected item sits at the
 * container's origin. The item list is rebuilt from the layout's children each time the layout
 * repositions. Swipes or SetActiveElement move the selection, and UpdatePosition tweens the
 * container to it. While dragging, all items are enabled; once a move finishes, only the selected
 * one stays enabled and the others are gently disabled.
 */
using System.Collections.Generic;
using Assets.Views.Base.Common.Initialization;
using Assets.Views.Base.Common.Layouts;
using Assets.Views.Base.Common.Misc.Managing;
using UnityEngine;

namespace Assets.Views.Base.Common.Swipe
{
    public class MultiSwipeMoveController : SwipeMoveController
    {
        public LineLayout Layout;
        private int _selectedItem;
        private bool _visibleUpdated;

        private readonly List<UIWidget> _items = new List<UIWidget>();

        /// <summary>
        /// Clamps on read, not on write: with 5 items, a stored 7 reads as 4 and -2 reads as 0.
        /// Since ++ and -- read first, swipes never push the stored value out of range; only
        /// SetActiveElement can. With no items it reads -1.
        /// </summary>
        private int SelectedItem
        {
            get
            {
                if (_selectedItem >= _items.Count)
                {
                    return _items.Count - 1;
                }

                return _selectedItem < 0 ? 0 : _selectedItem;
            }
            set { _selectedItem = value; }
        }

        protected override Vector3 DestinationPosition
        {
            get
            {
                // Negates the selected item's x so that item lands at x 0: an item at x 300 moves
                // the container to -300.
                return _items.Count == 0
                    ? Vector3.zero
                    : new Vector3(-_items[SelectedItem].transform.localPosition.x, 0);
            }
        }

        protected override void OnStarting()
        {
            if (Layout == null)
            {
                throw new System.NullReferenceException("LineLayout not found");
            }

            Layout.OnRepostion += OnLineLayoutRepostion;
        }

        private void OnLineLayoutRepostion()
        {
            _items.Clear();
            _items.AddRange(Layout.GetChildren());
            UpdatePosition();
        }

        public override void OnDrag(Vector2 delta)
        {
            if (_visibleUpdated)
            {
                _visibleUpdated = false;
            }
            // Each drag step re-enables every item, since the flag is cleared just before.
            UpdateVisibility();
            base.OnDrag(delta);
        }

        public void SetActiveElement(int index)
        {
            SelectedItem = index;
            UpdatePosition();
        }
        
        public override void UpdatePosition()
        {
            // With no items, no tween runs and OnFinishUpdatePosition is never reached.
            if (_items.Count > 0)
            {
                base.UpdatePosition();
            }
        }
         
        public override void OnSwiped(Directions direction)
        {
            switch (direction)
            {
                case Directions.Left:
                    SelectedItem++;
                    break;
                case Directions.Right:
                    // Left advances to the next item and Right goes back; Up and Down only
                    // re-tween to the current one.
                    SelectedItem--;
                    break;
            }
            UpdatePosition();
        }

        protected override void OnFinishUpdatePosition()
        {
            // Clearing the flag makes the selected-only pass run even right after a drag has set
            // it.
            _visibleUpdated = false;
            UpdateVisibility(true);
        }

        private void UpdateVisibility(bool showOnlySelectedItem = false)
        {
            if (_visibleUpdated)
            {
                return;
            }

            for (var i = 0; i < _items.Count; i++)
            {
                var item = _items[i];
                var handler = item.gameObject.GetOrAddComponent<UIWidgetGentlyDisabler>();
                if (!showOnlySelectedItem || i == SelectedItem)
                {
                    handler.EnableGently();
                }
                else
                {
                    handler.DisableGently();               
                } 
            }

            _visibleUpdated = true;
        }      
    }
}
