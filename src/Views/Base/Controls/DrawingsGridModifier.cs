/*
 * Adjusts a grid's items per line based on the size of a bound collection, re-evaluated whenever
 * the collection reports a change.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Layouts;

namespace Assets.Views.Base.Controls
{
    public class DrawingsGridModifier : NguiBinding
    {
        #region Fields (private)

        private GridLayout _gridLayout;
        private Collection _drawings;

        #endregion

        protected override void Bind()
        {
            _gridLayout = GetComponent<GridLayout>();
            _drawings = FindCollection(Path) as Collection;
            if (_drawings != null)
            {
                _drawings.OnItemsChanged += OnChange;
            }
        }

        protected override void Unbind()
        {
            if (_drawings != null)
            {
                _drawings.OnItemsChanged -= OnChange;
            }
        }

        protected override void OnChange()
        {
            if (_drawings == null)
            {
                return;
            }

            int cntDrawings = this._drawings.Count;
            // The divisible-by-6 rule runs second and wins when both rules match. For example, 12
            // drawings end at 3 per line, 8 drawings give 4, and 0 also gives 3. Counts that match
            // neither rule, such as 5, keep the previous MaxPerLine.
            if (cntDrawings % 4 == 0)
            {
                _gridLayout.MaxPerLine = 4;
            }

            if (cntDrawings % 6 == 0)
            {
                _gridLayout.MaxPerLine = 3;
            }
            base.OnChange();
        }
    }
}
