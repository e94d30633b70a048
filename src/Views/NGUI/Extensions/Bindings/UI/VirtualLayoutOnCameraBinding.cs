/*
 * Connects a bound collection to a VirtualLayoutOnCameraController and forwards a selected index
 * and a reset signal to it. Bind resolves the optional index and reset paths first and the
 * collection last. On each collection change, the collection is handed to the controller, the
 * bound index is reapplied, and InitList rebuilds the list. Changes of the index property only set
 * ItemIndexSelected, and any change of the reset property calls Reset.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.NGUI.Extensions.Layouts.Virtual;

using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Binding/Virtual Layout On Camera Binding")]
    public class VirtualLayoutOnCameraBinding : Binding
    {
        public BindingPath ScrollPositionIndexPath;
        public BindingPath ResetPath;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();

            RegisterNotEmptyPath(ScrollPositionIndexPath);
            RegisterNotEmptyPath(ResetPath);
        }

        protected override void OnAwake()
        {
            _controller = gameObject.GetComponent<VirtualLayoutOnCameraController>();

            // The collection is assigned here only if it is already set; OnChange assigns it again
            // on every change.
            if (_collection != null)
            {
                _controller.CollectionContexts = _collection;
            }
        }

        private IContextCollection _collection;
        private VirtualLayoutOnCameraController _controller;
        private Property<int> _selectedIndexProperty;
        private Property _resetProperty;


        protected override void Bind()
        {
            if (!ScrollPositionIndexPath.Empty)
            {
                _selectedIndexProperty = this.FindProperty<int>(ScrollPositionIndexPath);
            }

            if (_selectedIndexProperty != null)
            {
                _selectedIndexProperty.OnChange += OnSelectedIndexChanged;
            }

            // The reset property is untyped: only its change event is used, never its value.
            if (!ResetPath.Empty)
            {
                _resetProperty = FindProperty(ResetPath);
            }

            if (_resetProperty != null)
            {
                _resetProperty.OnChange += OnReset;
            }

            // The index and reset subscriptions stay in place even when the collection path
            // resolves to nothing.
            _collection = FindCollection(Path);

            if (_collection == null)
            {
                return;
            }

            _collection.OnItemsChanged += OnChange;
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

            if (_resetProperty != null)
            {
                _resetProperty.OnChange -= OnReset;
                _resetProperty = null;
            }
        }

        /// <summary>
        /// UpdateContext runs this right after Bind, so the list is first built from the items
        /// already in the collection.
        /// </summary>
        protected override void OnChange()
        {
            if (_collection == null)
            {
                return;
            }

            _controller.CollectionContexts = _collection;

            if (_selectedIndexProperty != null)
            {
                // The index is set before InitList, so InitList runs with it already in place.
                OnSelectedIndexChanged();
            }

            _controller.InitList();

            base.OnChange();
        }

        private void OnSelectedIndexChanged()
        {
            _controller.ItemIndexSelected = _selectedIndexProperty;
        }

        /// <summary>
        /// Sets the controller's index directly without touching the bound property; ignored while
        /// no collection is bound.
        /// </summary>
        public void SelectedIndex(int index)
        {
            if (_controller != null && _collection != null)
            {
                _controller.ItemIndexSelected = index;
            }
        }

        private void OnReset()
        {
            _controller.Reset();
        }
    }
}
