/*
 * Scrolls a ScrollView to bring a list item into view after the layout repositions; a bound
 * integer picks the item. It also keeps an open or closed state for each item. The bound value is
 * one-based: OnChange turns it into a zero-based _index and toggles that item's state, -1 clears
 * all state and 0 is ignored. On the layout's OnRepostion event, LayoutReposition starts a
 * coroutine that waits a few frames, measures the item's offset and moves the panel, either at
 * once or in per-frame steps. _layoutRepositionApply blocks further reposition handling until that
 * coroutine finishes.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Assets.Views.Base.Common.Binding.Collections;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Layouts;
using Assets.Views.Base.Common.Binding.Core.Helpers;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.UI;
using UnityEngine;
using CollectionSourceBinding = Assets.Views.NGUI.Extensions.Bindings.Collections.CollectionSourceBinding;

namespace Assets.Views.Base.Common.Binding.UI
{
    [System.Serializable]
    [AddComponentMenu("Braredex/Binding/ScrollToPositionBinding")]
    public class ScrollToPositionBinding : NguiBinding
    {
        /// <summary>
        /// Number of frames to wait after ResetOnNextFrame before item positions are read.
        /// </summary>
        private const int FrameDelay = 3;
        /// <summary>
        /// Items with an index below this value scroll in this many smooth steps. Later items use
        /// one step per index.
        /// </summary>
        private const int MoveFrame = 5;
        public ScrollView Panel;
        public Assets.Views.NGUI.Extensions.Bindings.Collections.CollectionSourceBinding Items;
        public BaseLayout Layout;
        public IntProperty ItemIndex;
        public bool OnlyOneItemOpen;
        public bool ScrollSmoothly;

        private int _index = -1;
        private int _indexPrev = -1;
        private float _offsetY;
        private float _offsetYTween;
        private float _moveVelocity;
        private bool _indexChanged;
        private bool _layoutRepositionApply = true;
        private Dictionary<int, bool> _itemsState;
        private IEnumerator _moveEnumerator;

        protected override void Bind()
        {
            ItemIndex = (IntProperty)FindProperty(Path);
            // If the path resolves to nothing, no events are subscribed and _itemsState stays
            // null.
            if (ItemIndex == null) return;
            _itemsState = new Dictionary<int, bool>();
            ItemIndex.OnChange += OnChange;
            Layout.OnRepostion += LayoutReposition;
        }

        private void LayoutReposition()
        {
            if (!_layoutRepositionApply || _index == -1) return;

            // When no bound change is pending, the reposition toggles the current item here. If
            // only one item may be open, it first closes the previous item.
            if (!_indexChanged)
            {
                if (OnlyOneItemOpen && _indexPrev != _index)
                {
                    _itemsState[_indexPrev] = false;
                }
                else
                {
                    _offsetYTween = 0f;
                }
                _indexPrev = _index;
                bool opened;
                _itemsState.TryGetValue(_index, out opened);
                _itemsState[_index] = !opened;
            }

            _moveEnumerator = StartMoveRelative();
            StartCoroutine(_moveEnumerator);
            _layoutRepositionApply = false;
        }

        private IEnumerator StartMoveRelative()
        {
            Panel.ResetOnNextFrame();
            for (int i = 0; i < FrameDelay; i++)
            {
                yield return null;
            }
            _moveEnumerator = null;
            var item = Items.GetItemByIndex(_index);
            var itemWidget = item.GetComponent<UIWidget>();
            _offsetY = Math.Abs(itemWidget.transform.localPosition.y);
            // If the item's y is under 1 unit, the offset is estimated as index times widget
            // height. Example: index 3 with height 80 gives 240.
            if (_offsetY < 1) _offsetY = _index * itemWidget.height;

            // Example: an offset of 240 at index 3 gives 5 steps of 48, while at index 10 it gives
            // 10 steps of 24.
            if (_index < MoveFrame)
            {
                _moveVelocity = _offsetY / MoveFrame;
            }
            else
            {
                _moveVelocity = _offsetY / _index;
            }

            bool itemState;
            _itemsState.TryGetValue(_index, out itemState);

            // Only an item now marked open, with a positive offset, causes a scroll. Closing an
            // item leaves the panel where it is.
            if (itemState && _offsetY > 0f)
            {
                if (ScrollSmoothly)
                {
                    MoveSmoothly();
                }
                else
                {
                    Panel.MoveRelative(new Vector3(0f, _offsetY, 0f));
                }
            }

            if (_indexChanged)
            {
                _indexChanged = false;
            }
            _layoutRepositionApply = true;
        }

        private void MoveSmoothly()
        {
            // _offsetYTween adds up the distance already scheduled. Each step moves the panel by
            // the rounded velocity one frame later, until that total reaches _offsetY.
            _offsetYTween += _moveVelocity;
            // The coroutine is started by name, so renaming MoveSmoothlyStart would stop smooth
            // scrolling.
            StartCoroutine("MoveSmoothlyStart", Mathf.RoundToInt(_moveVelocity));
        }

        private IEnumerator MoveSmoothlyStart(int offsetY)
        {
            yield return null;
            Panel.MoveRelative(new Vector3(0f, offsetY, 0f));
            if (_offsetY > _offsetYTween)
            {
                MoveSmoothly();
            }
        }

        protected override void OnChange()
        {
            // -1 resets all item state, and 0 is skipped because item numbers in the bound value
            // start at 1.
            if ((int)ItemIndex == -1)
            {
                ClearValues();
                return;
            }

            if ((int)ItemIndex == 0)
            {
              return;
            }

            _indexPrev = _index;
            if (OnlyOneItemOpen)
            {
                _itemsState[_indexPrev] = false;
            }

            // Example: a bound value of 4 selects _index 3.
            _index = ItemIndex.Value - 1;
            _indexChanged = true;
            _offsetYTween = 0f;

            bool itemState;
            _itemsState.TryGetValue(_index, out itemState);
            if (itemState)
            {
                _itemsState[_index] = false;
            }
            else
            {
                _itemsState[_index] = true;
            }
        }

        private void ClearValues()
        {
            _itemsState.Clear();
            // Indexes reset to 0 rather than -1, so the next reposition still runs for item 0.
            _index = 0;
            _indexPrev = 0;
            _offsetYTween = 0f;
        }
    }
}
