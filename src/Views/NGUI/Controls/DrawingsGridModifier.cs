/*
 * Sets the sibling GridLayout's items-per-line from the size of the bound collection whenever its
 * items change, then lets the base binding handle the change.
 */
using Assets.Model.Base.Gameplay;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.NGUI.Extensions.Layouts;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
	public class DrawingsGridModifier : Binding
	{
        private GridLayout _gridLayout;
		private Collection _drawings;

		protected override void Bind()
		{
			_gridLayout = GetComponent<GridLayout>();

			_drawings = FindCollection(Path) as Collection;
			if (_drawings != null)
				_drawings.OnItemsChanged += OnChange;
		}

		protected override void Unbind()
		{
			if (_drawings != null)
				_drawings.OnItemsChanged -= OnChange;
		}

		protected override void OnChange()
		{
			if (_drawings == null)
				return;

			// The checks run in order, so the later one wins. A count of 8 gives 4 per line, while
			// 12 or 0 match both checks and end at 3. A count of 10 matches neither and leaves
			// MaxPerLine unchanged.
			int count = _drawings.Count;
			if (count % 4 == 0)
				_gridLayout.MaxPerLine = 4;

			if (count % 6 == 0)
				_gridLayout.MaxPerLine = 3;

			base.OnChange();
		}
	}
}
