/*
 * Keeps a TabManager's selected tab and an int view-model property in step in both directions.
 * OnAwake finds the tab manager once and hooks its selection event, while Bind looks up the
 * property by Path. A property change pushes the index into the tab manager, and a tab selection
 * writes the index back into the property.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Buttons;
using UnityEngine;

namespace Assets.Views.Base.Common.Bindings
{
    [RequireComponent(typeof (TabManager))]
    [AddComponentMenu("Braredex/Binding/Tab Manager Binding")]
    public class TabManagerBinding : Core.Binding
    {
        private Property<int> _tabIndex;

        private TabManager _tabManager;

        protected override void OnAwake()
        {
            _tabManager = gameObject.GetComponent<TabManager>();
            if (_tabManager != null)
            {
                _tabManager.OnSelectedIndexChanged += TabManagerOnSelectedIndexChanged;
            }
        }

        protected override void Bind()
        {
            _tabIndex = FindProperty<int>(Path);
            if (_tabIndex != null)
            {
                _tabIndex.OnChange += OnChange;
            }
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _tabIndex);
        }

        protected override void OnChange()
        {
            // Both ends must be present. If the property hasn't been found yet or no TabManager
            // exists on the object, the change is ignored.
            if (_tabManager != null && _tabIndex != null)
            {
                _tabManager.SelectedIndex = _tabIndex.Value;
            }
            base.OnChange();
        }

        private void TabManagerOnSelectedIndexChanged()
        {
            if (_tabManager != null && _tabIndex != null)
            {
                _tabIndex.Set(_tabManager.SelectedIndex);
            }
        }
    }
}
