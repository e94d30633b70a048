/*
 * Represents one dropdown entry. It keeps its position and display text, localized unless told
 * otherwise. On click it marks itself selected and reports its position to OnClick, which
 * DropDownContext points at its own selection handler.
 */
using System;

using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Controls.DropDown
{
    public class DropDownItemContext : SimpleContext
    {
        public readonly BoolProperty Selected;

        public readonly StringProperty TextValue;

        public Action<int> OnClick;

        public DropDownItemContext(string value, int index, bool useLocalization = true)
        {
            Selected = new BoolProperty();
            TextValue = new StringProperty();

            TextValue.Set(useLocalization ? Localizer.Instance.Localize(value) : value);
            Index = index;
        }

        public int Index { get; private set; }

        public void OnClickCallback()
        {
            Selected.Set(true);

            if (OnClick != null)
            {
                OnClick(Index);
            }
        }
    }
}
