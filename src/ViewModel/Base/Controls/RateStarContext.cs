/*
 * Represents one rating star: Set stores the position the star reports, OnSelect only changes the
 * bound Selected flag, and OnClick passes the stored position to OnSelectionChanged, doing nothing
 * if no handler is attached.
 */
namespace Assets.ViewModel.Base.Controls
{
    using System;

    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;

    public class RateStarContext : SimpleContext
    {
        public readonly BoolProperty Selected = new BoolProperty();

        public Action<int> OnSelectionChanged;

        private int _index;

        public void Set(int index)
        {
            this._index = index;
        }

        public void OnSelect(bool value)
        {
            this.Selected.Set(value);
        }

        public void OnClick()
        {
            if (this.OnSelectionChanged != null)
            {
                this.OnSelectionChanged(_index);
            }
        }
    }
}
