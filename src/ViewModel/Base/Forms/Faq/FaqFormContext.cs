/*
 * Lists the contents of one FAQ category. Its child categories come first and its articles after
 * them, both fetched from KayakoSupport and wrapped as FaqCategoryListItem states. The form state
 * is the category itself, and clicking a subcategory row reopens this form for that subcategory.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using KayakoRestApi.Core.Knowledgebase;

namespace Assets.ViewModel.Base.Forms.Faq
{
	public class FaqFormContext : FormContext<KnowledgebaseCategory>
	{
		public readonly Collection<FaqCategoryListItem> ItemsCollection = new Collection<FaqCategoryListItem>();

		protected override void Refresh(UserReadContext user)
		{
			TitleText.SetLocalizedValue("forms-faqForm-title");
			// A null category keeps the generic title and leaves the list as it is.
			if (CurrentState == null)
				return;
			// Only a category that has a parent, with a non-zero parent id, shows its own title. A
			// top-level category keeps the generic title.
			if (CurrentState.ParentKnowledgebaseCategory != null && CurrentState.ParentKnowledgebaseCategoryId != 0)
			{
				TitleText.Set(CurrentState.Title);
			}
            ItemsCollection.Set(GetItems());
		}

		IEnumerable<FaqCategoryListItem.State> GetItems()
		{
			foreach (var category in AppViewModel.KayakoSupport.GetFaqCategoriesForParentCategory(CurrentState))
			{
				var state = new FaqCategoryListItem.State
				{
					CategoryInfo = category
				};
				yield return state;
			}
			foreach (var article in AppViewModel.KayakoSupport.GetFaqArticlesForCategory(CurrentState))
			{
				var state = new FaqCategoryListItem.State
				{
					ArticleInfo = article
				};
				yield return state;
			}
		}
	}
}
