// Stands in for the knowledgebase (FAQ) types of the Kayako support desk's REST client library
// (KayakoRestApi.Core.Knowledgebase): plain data, read from the local support store's FAQ file.
using System.Collections.Generic;

namespace KayakoRestApi.Core.Knowledgebase
{
    public class KnowledgebaseCategory
    {
        public int Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// 0 for a top-level category.
        /// </summary>
        public int ParentKnowledgebaseCategoryId { get; set; }
        public KnowledgebaseCategory ParentKnowledgebaseCategory { get; set; }
        public List<KnowledgebaseCategory> Subcategories { get; set; }
        public List<KnowledgebaseArticle> Articles { get; set; }
    }

    public class KnowledgebaseArticle
    {
        public string Subject { get; set; }
        public string ContentsText { get; set; }
        /// <summary>
        /// Ids of the categories the article is listed in.
        /// </summary>
        public int[] Categories { get; set; }
    }
}
