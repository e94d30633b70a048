/*
 * Data context for one item of an items source, adding an index and a selection flag with a change
 * event. A click is forwarded to the owning NguiItemsSourceBinding as a selection change, while
 * SetSelected and SetIndex store state set from outside.
 */
using System;
using Assets.Views.Base.Common.Binding.Collections;
using Random = UnityEngine.Random;

namespace Assets.Views.Base.Common.Binding.Core
{
    public class NguiItemDataContext : NguiVariableDataContext
    {
        public event Action OnSelectedChange;

        public NguiItemsSourceBinding ItemsSource { get; set; }

        private bool _selected;

        public bool ForceBindingsUpdate;

        /// <summary>
        /// When ForceBindingsUpdate is on, SetContext reapplies even an unchanged context, and
        /// child bindings are re-scanned each time.
        /// </summary>
        protected override bool UpdateBindingsOnContextUpdate { get { return ForceBindingsUpdate; } }

        public bool Selected
        {
            get { return _selected; }
            private set
            {
                // The event fires only on an actual change, e.g. setting true twice raises it
                // once.
                bool needNotify = value != _selected && OnSelectedChange != null;
                _selected = value;
                if (needNotify)
                {
                    OnSelectedChange();
                }
            }
        }

        public int Index { get; private set; }

        protected virtual void OnClick()
        {
            // Items without an ItemsSource ignore clicks.
            if (ItemsSource != null)
            {
                ItemsSource.OnSelectionChange(gameObject);
            }
        }

        public void SetSelected(bool selected)
        {
            Selected = selected;
        }

        public void SetIndex(int index)
        {
            Index = index;
        }
    }
}
