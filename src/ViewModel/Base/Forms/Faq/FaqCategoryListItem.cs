/*
 * One row of an FAQ list, standing for either a subcategory or an article. Set takes the row name
 * from the category title when CategoryInfo is present, and from the article subject otherwise. A
 * click opens the FAQ form for the category, or the article form with the article in its state.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using KayakoRestApi.Core.Knowledgebase;

namespace Assets.ViewModel.Base.Forms.Faq
{
	public class FaqCategoryListItem : SimpleContext, ISettableContext<FaqCategoryListItem.State>
	{
		public class State
		{
			public KnowledgebaseCategory CategoryInfo;
			public KnowledgebaseArticle ArticleInfo;
		}

		#region Properties

		public readonly StringProperty Name = new StringProperty();

		#endregion

		State _currentInfo;

		public void Set(State info)
		{
			_currentInfo = info;
			// The state must carry at least one of the two. When both are set, the category wins.
			Name.Set(_currentInfo.CategoryInfo != null? _currentInfo.CategoryInfo.Title : _currentInfo.ArticleInfo.Subject);
		}

		public void OnCategoryClick()
		{
            if (_currentInfo.CategoryInfo != null)
			{
				AppViewModel.Forms.Open(FormType.FaqForm, _currentInfo.CategoryInfo);
			}
			else
			{
				AppViewModel.Forms.Open(FormType.FaqArticleForm, new FaqArticleFormContext.State
				{
					Article = _currentInfo.ArticleInfo
				});
			}
		}
	}
}
