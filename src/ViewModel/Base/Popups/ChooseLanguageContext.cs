/*
 * Lists the enabled languages as selectable items, marks the state's language as selected, and
 * passes the chosen language to the state's callback on apply. A click only updates the state and
 * the selection marks. The callback runs from OnApplyClick, after the popup is closed.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model.Base.Common.Settings;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.AllianceSettings;

namespace Assets.ViewModel.Base.Popups
{
	public class ChooseLanguageContext : PopupContext<ChooseLanguageContext.State>
	{
		public readonly Collection<LanguageListItemContext> LanguageListItems = new Collection<LanguageListItemContext>();

		protected override void Set()
		{
			LanguageListItems.Set(GetLanguages());
		}

		private IEnumerable<LanguageListItemContext.State> GetLanguages()
		{
			foreach (Language language in AppModel.Settings.GetEnabledLanguages())
			{
				var itemState = new LanguageListItemContext.State();
				itemState.Language = language;
				itemState.OnItemClick = OnClick;
				itemState.Selected = language == CurrentState.AllianceLanguage;
				yield return itemState;
			}
		}

		protected void OnClick(Language language)
		{
			CurrentState.AllianceLanguage = language;
			// Every item is reset, so only items whose language equals the clicked one stay
			// selected.
			foreach (LanguageListItemContext item in LanguageListItems)
			{
				item.ItemSelected.Set(item.LanguageValue == language);
			}
		}

		public void OnApplyClick()
		{
			ClosePopup();
			// The callback is optional; without it, applying just closes the popup.
			if (CurrentState.OnLanguageChoosen != null)
			{
				CurrentState.OnLanguageChoosen(CurrentState.AllianceLanguage);
			}
		}

		public class State
		{
			public Language AllianceLanguage;
			public Action<Language> OnLanguageChoosen;
		}
	}
}
