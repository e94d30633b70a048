/*
 * Pages through a row of widgets laid out by a LineLayout. Swipes move the selected index by one
 * and SetActiveElement jumps to one. The base controller then moves toward the negated x of the
 * selected item. The item list is rebuilt each time the layout repositions. Dragging shows every
 * item; once a move finishes, only the selected item stays enabled.
 */
using System.Collections.Generic;
using Assets.Views.Base.Common.Managing;
using Assets.Views.NGUI.Extensions.Layouts;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Swipe {
    public class MultiSwipeMoveController : SwipeMoveController {
        public LineLayout Layout;

        private int _selectedItem;

        private bool _visibleUpdated;

        private readonly List<UIWidget> _items = new List<UIWidget>();

        private int SelectedItem {
            get {
                // The index is clamped on read, not on write. Example: with 4 items, a stored 5
                // reads as 3 and -2 reads as 0. With no items it reads -1, which
                // DestinationPosition guards against.
                if (_selectedItem >= _items.Count) {
                    return _items.Count - 1;
                }
                return _selectedItem >= 0 ? _selectedItem : 0;
            }
            set { _selectedItem = value; }
        }

        protected override Vector3 DestinationPosition {
            get {
                // Example: a selected item at x 600 gives a target of (-600, 0); an empty list
                // gives zero.
                return _items.Count != 0 ? new Vector3(-_items[SelectedItem].transform.localPosition.x, 0) : Vector3.zero;
            }
        }

        protected override void OnStarting() {
            if (Layout == null) {
                throw new System.NullReferenceException("LineLayout not found");
            }
            Layout.OnRepostion += OnLineLayoutRepostion;
        }

        private void OnLineLayoutRepostion() {
            _items.Clear();
            _items.AddRange(Layout.GetChildren());
            UpdatePosition();
        }

        public override void OnDrag(Vector2 delta) {
            // Clearing the flag before the call means every drag event re-enables all items.
            if (_visibleUpdated) {
                _visibleUpdated = false;
            }
            UpdateVisibility();
            base.OnDrag(delta);
        }

        public void SetActiveElement(int index) {
            SelectedItem = index;
            UpdatePosition();
        }

        public override void UpdatePosition() {
            // The base update waits until the layout has supplied items.
            if (_items.Count > 0) {
                base.UpdatePosition();
            }
        }

        public override void OnSwiped(Directions direction) {
            switch (direction) {
                case Directions.Left:
                    // The += reads the clamped value, so repeated swipes past an end do not pile
                    // up. Example: with 4 items at index 3, two Left swipes each store 4, and one
                    // Right then stores 2.
                    SelectedItem += 1;
                    break;
                case Directions.Right:
                    SelectedItem -= 1;
                    break;
           }
           UpdatePosition();
        }

        protected override void OnFinishUpdatePosition() {
            // Resetting the flag ensures the post-move pass always runs and hides all but the
            // selected item.
            _visibleUpdated = false;
            UpdateVisibility(true);
        }

        private void UpdateVisibility(bool showOnlySelectedItem = false) {
            if (_visibleUpdated) {
                return;
            }
            for (var i = 0; i < _items.Count; i++) {
                var element = _items[i];
                // Visibility is toggled through a UIWidgetGentlyDisabler, which is added on first
                // use.
                var gently = element.gameObject.GetOrAddComponent<UIWidgetGentlyDisabler>();
                if (!showOnlySelectedItem || i == SelectedItem) {
                    gently.EnableGently();
                }
                else {
                    gently.DisableGently();
                }
            }
            _visibleUpdated = true;
        }
    }
}
