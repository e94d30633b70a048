/*
 * Holds a dropdown's items, its current index and text, and whether the list is open. Set builds
 * one item context per string, marks the starting item and wires each item's click to
 * OnSelectItem. Selection by click, by Index or by SetIndex goes through SelectItem. SelectItem
 * stores the index, copies the item's text into CurrValue, closes the list and resets the selected
 * flag on every item. Each enable returns the selection to the index given to Set, and each
 * disable closes the list.
 */
using System;

using Assets.Dependencies.Utility;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Controls.DropDown
{
    public class DropDownContext : SimpleContext
    {
        public readonly Collection<DropDownItemContext> DropDownList = new Collection<DropDownItemContext>();

        public readonly StringProperty CurrValue = new StringProperty();

        public readonly BoolProperty DropDownVisibility = new BoolProperty();

        private Action _onItemSelected;

        /// <summary>
        /// Listeners are raised only by OnSelectItem, not by Index, SetIndex or enabling.
        /// </summary>
        public event Action OnItemSelected
        {
            add
            {
                _onItemSelected += value;
            }
            remove
            {
                _onItemSelected -= value;
            }
        }

        private SmartIEnumerable<string> _dropDownItems;

        private int _index;

        private int _defaultIndex;
 
        public virtual int Index
        {
            get
            {
                return _index;
            }
            set
            {
                SelectItem(value);
            }
        }

        public virtual void Set(SmartIEnumerable<string> dropDownItems, int index = 0, bool useLocalization = true)
        {
            dropDownItems.ForceIfNotCasted();

            // A null or empty source returns early, leaving the previous items, default index and
            // selection in place.
            if (dropDownItems.IsNull || dropDownItems.Count == 0)
            {
                return;
            }

            _dropDownItems = dropDownItems;
            _defaultIndex = index;

            DropDownList.Set(dropDownItems, (name, i) =>
            {
                DropDownItemContext item = new DropDownItemContext(dropDownItems[i], i, useLocalization);
                item.Selected.Set(i == index);
                item.OnClick += OnSelectItem;
                return item;
            });

            // The selection flags were already set while the items were built, so only the index,
            // text and closed state are updated here.
            SetIndexImpl(_defaultIndex);
        }

        protected override void OnEnabled()
        {
            SelectItem(_defaultIndex);
        }

        protected override void OnDisabled()
        {
            DropDownVisibility.Set(false);
        }

        public virtual void SetIndex(int index)
        {
            SelectItem(index);
        }

        protected string GetStringByIndex(int index)
        {
            return _dropDownItems[index];
        }

        private void SetIndexImpl(int index)
        {
            if (DropDownList.Count == 0)
            {
                return;
            }

            // An index past the end is ignored and changes nothing.
            if (DropDownList.Count <= index)
            {
                return;
            }

            _index = index;

            DropDownItemContext item = DropDownList[index];
            if (item == null)
            {
                return;
            }

            CurrValue.Set(item.TextValue);
            DropDownVisibility.Set(false);
        }

        private void SelectItem(int index)
        {
            SetIndexImpl(index);
            // Flags are marked from _index rather than from the argument, so an ignored
            // out-of-range index keeps the old item marked.
            foreach (DropDownItemContext item in DropDownList)
            {
                item.Selected.Set(item.Index == _index);
            }
        }

        public void OnOpenClick()
        {
            DropDownVisibility.Set(!DropDownVisibility);
        }

        public void OnSelectItem(int index)
        {
            SelectItem(index);
            if (_onItemSelected != null)
            {
                _onItemSelected();
            }
        }
    }
}
