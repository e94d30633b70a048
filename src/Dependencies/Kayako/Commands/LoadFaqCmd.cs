using System;
using System.Collections.Generic;
using KayakoRestApi.Core.Knowledgebase;

namespace Assets.Dependencies.Kayako.Commands
{
    /// <summary>
    /// Loads knowledgebase categories and articles for one app and language and assembles them into
    /// a single tree.
    /// </summary>
    public class LoadFaqCmd : BaseKayakoCmd
    {
        private readonly ISupport _support;
        private readonly string _appId;
        private readonly string _lang;

        public LoadFaqCmd(ISupport support, string appId, string lang) : base("LoadFaq")
        {
            _support = support;
            _appId = appId;
            _lang = lang;
        }

        protected override void Action()
        {
            // With no support object nothing loads, yet the command still reports OK.
            if (_support==null) { return; }
            var cats = _support.Client.Extensions.GetKnowledgebaseCategories(_appId, _lang);
            var articles = _support.Client.Extensions.GetKnowledgebaseArticles(_appId, _lang);
            _support.UpdateKnowledgebase(CreateFaqFromData(cats, articles));
        }

        private KnowledgebaseCategory CreateFaqFromData(List<KnowledgebaseCategory> categories, List<KnowledgebaseArticle> articles)
        {
            // Synthetic root whose Id is left unset; categories whose parent id matches that unset
            // Id become top-level.
            var faq = new KnowledgebaseCategory
            {
                ParentKnowledgebaseCategory = null,
                ParentKnowledgebaseCategoryId = 0
            };
            faq.Subcategories = GetSubcategoriesWithArticles(categories, articles, faq);

            // get rid of root category with empty name, select first real category
            return faq.Subcategories.Count == 1 ? faq.Subcategories[0] : faq;
        }

        /// <summary>
        /// Recursively gathers the categories whose parent id equals the given category's id, sets
        /// their parent links and attaches every article that lists them. An article listed in
        /// several categories appears under each. Parent ids must form a tree, or the recursion
        /// never ends.
        /// </summary>
        private List<KnowledgebaseCategory> GetSubcategoriesWithArticles(List<KnowledgebaseCategory> categorySet, List<KnowledgebaseArticle> articleSet, KnowledgebaseCategory parentCategory)
        {
            var subcategories = new List<KnowledgebaseCategory>();
            foreach (var category in categorySet)
            {
                if (category.ParentKnowledgebaseCategoryId == parentCategory.Id)
                {
                    category.ParentKnowledgebaseCategory = parentCategory;
                    category.Subcategories = GetSubcategoriesWithArticles(categorySet, articleSet, category);
                    category.Articles = new List<KnowledgebaseArticle>();
                    foreach (var article in articleSet)
                    {
                        if (Array.IndexOf(article.Categories, category.Id) != -1)
                        {
                            category.Articles.Add(article);
                        }
                    }
                    subcategories.Add(category);
                }
            }

            return subcategories;
        }
    }
}
