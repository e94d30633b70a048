/*
 * Drives a VirtualLayoutController from a bound collection; the controller fetches items by index
 * through DataProvider. Bind subscribes to item changes and to the optional scroll-index,
 * remember-position and last-index paths, and calls OnChange once so the layout is built right
 * away. Each change passes the item count and a scroll index to UpdateLayout. While the object is
 * inactive, or while MustUpdate is false, the index is held and applied on the next OnEnabled.
 */
using System;

using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.NGUI.Extensions.Layouts.Virtual;

using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Binding/Virtual Layout Binding")]
    public class VirtualLayoutBinding : Binding
    {
        public enum ScrollPositions
        {
            Top,
            Center,
            Bottom
        }

        public BindingPath LastIndex;
        public BindingPath ScrollPositionIndexPath;
        public BindingPath RememberPositionPath;
        public bool UpdateOnlyForVisibleElementsBeta;

        private bool MustUpdate
        {
            get
            {
                // False only when the flag is on and the container's total y offset exceeds
                // ContainerHeight times Multiplier; for example, a height of 800 with Multiplier
                // 0.5 stops updates once the offset passes 400.
                return !(UpdateOnlyForVisibleElementsBeta && _controller.ContainerTotalOffset.y > _controller.ContainerHeight * Multiplier);
            }
        }

        public double Multiplier = 0.5;

        public ScrollPositions DefaultScollPosition;

        private VirtualLayoutController _controller;
        private Property<int> _selectedIndexProperty;
        private Property<int> _lastIndexProperty;
        private Property<bool> _rememberPositionProperty;

        /// <summary>
        /// Scroll index waiting for the object to become enabled; null when nothing is pending.
        /// </summary>
        private int? _indexToScrollDelayed;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();

            RegisterNotEmptyPath(LastIndex);
            RegisterNotEmptyPath(ScrollPositionIndexPath);
            RegisterNotEmptyPath(RememberPositionPath);
        }

        protected override void OnAwake()
        {
            _controller = gameObject.GetComponent<VirtualLayoutController>();

            // The lambda reads _collection on every call, so it follows rebinding and returns null
            // while unbound.
            _controller.DataProvider = i => _collection == null ? null : _collection[i];
        }

        protected override void OnEnabled()
        {
            // Applies the index deferred by OnChange using the current item count, then clears it.
            if (_indexToScrollDelayed != null)
            {
                if (_controller != null)
                {
                    _controller.UpdateLayout(_collection.Count, _indexToScrollDelayed.Value);
                }

                _indexToScrollDelayed = null;
            }
        }

        protected override void Unbind()
        {
            if (_collection != null)
            {
                _collection.OnItemsChanged -= OnChange;
                _collection = null;
            }

            if (_selectedIndexProperty != null)
            {
                _selectedIndexProperty.OnChange -= OnSelectedIndexChanged;
                _selectedIndexProperty = null;
            }

            if (_rememberPositionProperty != null)
            {
                _rememberPositionProperty.OnChange -= OnRememberPositionPropertyChanged;
                _rememberPositionProperty = null;
            }

            if (_controller != null)
            {
                // The controller outlives unbinding, so only this handler is removed from it.
                _controller.OnLastIndexReached -= SetReachedIndex;
            }

            _lastIndexProperty = null;
            _indexToScrollDelayed = null;
        }
        
        private IContextCollection _collection;

        protected override void Bind()
        {            
            _collection = FindCollection(Path);
            
            if (_collection == null)
            {
                return;
            }

            _collection.OnItemsChanged += OnChange;

            if (!ScrollPositionIndexPath.Empty)
            {
                _selectedIndexProperty = this.FindProperty<int>(ScrollPositionIndexPath);
            }

            if (_selectedIndexProperty != null)
            {
                _selectedIndexProperty.OnChange += OnSelectedIndexChanged;
            }

            // Runs after the scroll-index property is resolved, so the first layout already
            // scrolls to its value.
            OnChange();

            if (!RememberPositionPath.Empty)
            {
                _rememberPositionProperty = this.FindProperty<bool>(RememberPositionPath);
            }

            // Only later changes are copied to the controller; the property's current value is not
            // applied here.
            if (_rememberPositionProperty != null)
            {
                _rememberPositionProperty.OnChange += OnRememberPositionPropertyChanged;
            }

            if (!LastIndex.Empty)
            {
                _lastIndexProperty = this.FindProperty<int>(LastIndex);
            }

            if (_lastIndexProperty != null)
            {
                _controller.OnLastIndexReached += SetReachedIndex;
            }
        }

        protected override void OnChange()
        {
            if (_collection == null || _controller == null)
            {
                return;
            }

            // Without a scroll-index property, the starting index comes from DefaultScollPosition.
            var index = _selectedIndexProperty == null ? GetDefaultIndex() : _selectedIndexProperty.Value;

            if (gameObject.activeSelf && gameObject.activeInHierarchy && MustUpdate)
            {
                _controller.UpdateLayout(_collection.Count, index);
            }
            else
            {
                _indexToScrollDelayed = index;
            }

            base.OnChange();
        }

        /// <summary>
        /// For example, 9 items give 0 for Top, 4 for Center and 8 for Bottom; an empty collection
        /// gives -1 for Bottom.
        /// </summary>
        private int GetDefaultIndex()
        {
            if (_collection != null)
            {
                switch (DefaultScollPosition)
                {
                    case ScrollPositions.Top:
                        return 0;
                    case ScrollPositions.Center:
                        return _collection.Count / 2;
                    case ScrollPositions.Bottom:
                        return _collection.Count - 1;
                }
            }

            return 0;
        }

        private void SetReachedIndex(int index)
        {
            // Acts only when the reached index is the last one, for example index 7 of 8 items,
            // and then writes the count 8, one past that index.
            if (index != _collection.Count - 1)
            {
                return;
            }

            // The write happens only while the LastIndex property is bound.
            if (_lastIndexProperty != null)
            {
                _lastIndexProperty.Set(_collection.Count);
            }
        }

        private void OnSelectedIndexChanged()
        {
            _controller.UpdateLayout(_collection.Count, _selectedIndexProperty);
        }

        /// <summary>
        /// Lets other code scroll directly; it reads _collection.Count, so a collection must be
        /// bound.
        /// </summary>
        public void UpdatePositionExternaly(int index)
        {
            _controller.UpdateLayout(_collection.Count, index);
        }

        private void OnRememberPositionPropertyChanged()
        {
            _controller.RememberScrollPosition = _rememberPositionProperty.Value;
        }
    }
}
