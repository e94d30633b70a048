/*
 * Shows a single FAQ article. Initialize sets the localized title, and Refresh copies the
 * article's subject and text from the state into the bound properties. The state is filled by
 * FaqCategoryListItem when an article row is clicked.
 */
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using KayakoRestApi.Core.Knowledgebase;

namespace Assets.ViewModel.Base.Forms.Faq
{
	public class FaqArticleFormContext : FormContext<FaqArticleFormContext.State>
	{
		public class State
		{
			public KnowledgebaseArticle Article;
		}

		#region Properties

		public readonly StringProperty ArticleTitle = new StringProperty();
		public readonly StringProperty ArticleText = new StringProperty();

		#endregion

		protected override void Initialize(UserReadContext user)
		{
			TitleText.SetLocalizedValue("forms-faqArticleForm-title");
		}

		protected override void Refresh(UserReadContext user)
		{
			ArticleTitle.Set(CurrentState.Article.Subject);
			ArticleText.Set(CurrentState.Article.ContentsText);
		}
	}
}
