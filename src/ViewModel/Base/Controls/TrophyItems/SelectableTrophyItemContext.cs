/*
 * A trophy item for single-choice selection: it keeps the selectable id from its parameters,
 * raises Clicked with that id when selectable, and shows the chosen state in IsSelected.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes.Core;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.ViewModel.Base.Controls.TrophyItems
{
	public class SelectableTrophyItemContext : TrophyItemRegularContext
	{
		public readonly BoolProperty IsSelected = new BoolProperty();

		public readonly BoolProperty IsSelectable = new BoolProperty();

		public readonly BoolProperty IsLastInGroup = new BoolProperty();

		public event Action<int> Clicked;

		public int Id { get; private set; }

		public override void Set(UserReadContext user, Parameters value)
		{
			base.Set(user, value);
			Id = value.SelectableId;
		}

		public void OnClick()
		{
            // Falls back to the base click when the item is not selectable or nothing listens to
            // Clicked.
            if (IsSelectable && Clicked != null)
			{
				Clicked(Id);
			}
			else
			{
				base.OnClick();
			}
		}

		public void Select()
		{
			SetSelectionState(true);
		}

		public void UnSelect()
		{
			SetSelectionState(false);
		}

		private void SetSelectionState(bool state)
		{
			IsSelected.Set(state);
		}
	}
}
