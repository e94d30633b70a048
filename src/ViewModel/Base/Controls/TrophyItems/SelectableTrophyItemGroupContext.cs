/*
 * Turns trophy parameters into item contexts. A plain reward becomes one non-selectable item,
 * while a list of choices becomes one selectable item per choice, each wired back to this group. A
 * click on any choice unselects all items, records its id in SelectedBonusId and marks the
 * matching item, so only one stays selected.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.ViewModel.Base.Controls.TrophyItems
{
	public class SelectableTrophyItemGroupContext : SimpleContext, ISettableContext2<Parameters>
	{
		public readonly Collection<SelectableTrophyItemContext> SelectableTrophyGroups = new Collection<SelectableTrophyItemContext>();
		/// <summary>
		/// Set to true only when selectable choices are built; nothing here sets it back to false.
		/// </summary>
		public bool IsSelectable;

		public int? SelectedBonusId { get; private set; }

		public void Set(UserReadContext user, Parameters value)
		{
			SelectableTrophyGroups.Set(GetSelectableTrophyItems(user, value));
		}

		private void OnBonusSelected(int id)
		{
			foreach (var tg in SelectableTrophyGroups)
			{
				tg.UnSelect();
			}
			// The id is kept even when no item matches it.
			SelectedBonusId = id;
			var group = SelectableTrophyGroups.FirstOrDefault(tg => tg.Id == id);
			if (group != null)
			{
				group.Select();
			}
		}

		/// <summary>
		/// An iterator, so IsSelectable changes only once the collection enumerates it.
		/// IsLastInGroup marks only the final item, for example index 2 of three choices.
		/// </summary>
		private IEnumerable<SelectableTrophyItemContext> GetSelectableTrophyItems(UserReadContext user, Parameters parameters)
		{
			if (parameters == null)
			{
				yield break;
			}
			if (parameters.Selectable == null)
			{
				var context = new SelectableTrophyItemContext();
				context.Set(user, parameters);

				context.IsLastInGroup.Set(true);
				context.IsSelectable.Set(false);
				yield return context;
				yield break;
			}
			IsSelectable = true;
			for (var i = 0; i < parameters.Selectable.Count; i++)
			{
				var context = new SelectableTrophyItemContext();
				context.Set(user, parameters.Selectable[i]);
				context.IsLastInGroup.Set(i == parameters.Selectable.Count - 1);
				context.IsSelectable.Set(true);

				context.Clicked += OnBonusSelected;
				yield return context;
			}
		}
	}
}
