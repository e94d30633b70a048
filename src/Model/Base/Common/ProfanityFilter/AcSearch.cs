/*
 * Aho-Corasick keyword search over a prebuilt automaton that has failure links. The three search
 * methods feed the text one character at a time through Transite. They report matches from the
 * keywords stored on each node reached, and differ only in whether they collect all matches, stop
 * at the first, or just answer yes or no.
 */
using System.Collections.Generic;
using System.Linq;

namespace Assets.Model.Base.Common.ProfanityFilter
{
    public class AcSearch
    {
        private readonly AcTreeNode _root;

        public AcSearch(IEnumerable<string> keywords)
        {
            _root = AcTree.Build(keywords, true, true);
        }

        /// <summary>
        /// Each match is reported at its start position, the current index minus the keyword length
        /// plus one. For example, "ab" ending at index 3 starts at 2. Overlapping matches are all
        /// returned, because a node also carries the keywords of its failure targets.
        /// </summary>
        public List<AcSearchResult> FindAll(string text, int index = 0)
        {
            var results = new List<AcSearchResult>();
            var ptr = _root;
            while (index < text.Length)
            {
                ptr = Transite(ptr, text[index]);
                if (ptr.HasKeywords)
                    results.AddRange(ptr.Keywords.Select(w =>
                        new AcSearchResult(index - w.Length + 1, w)));
                index++;
            }

            return results;
        }

        /// <summary>
        /// The first match is the one whose end comes earliest, not the earliest start.
        /// AcSearchResult.Empty is returned when nothing matches.
        /// </summary>
        public AcSearchResult FindFirst(string text, int index = 0)
        {
            var ptr = _root;
            while (index < text.Length)
            {
                ptr = Transite(ptr, text[index]);
                if (ptr.HasKeywords)
                {
                    var keyword = ptr.Keywords.First();
                    return new AcSearchResult(index - keyword.Length + 1, keyword);
                }
                index++;
            }

            return AcSearchResult.Empty;
        }

        public bool ContainsAny(string text, int index = 0)
        {
            var ptr = _root;
            while (index < text.Length)
            {
                ptr = Transite(ptr, text[index]);
                if (ptr.HasKeywords)
                {

                    return true;
                }
                index++;
            }

            return false;

        }

        /// <summary>
        /// Follows failure links until some node has a transition for the character. At the root
        /// with no transition, it stays at the root, so the search always has a node to continue
        /// from.
        /// </summary>
        private AcTreeNode Transite(AcTreeNode ptr, char ch)
        {
            AcTreeNode tr = null;
            while (tr == null)
            {
                tr = ptr.GetTransition(ch);
                if (ptr == _root)
                    break;
                if (tr == null)
                    ptr = ptr.Failure;
            }

            return tr ?? ptr;
        }
    }
}
