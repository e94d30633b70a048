/*
 * Builds the Aho-Corasick automaton in two passes. First it builds a trie with one path per
 * keyword. Then a breadth-first pass sets failure links and merges into each node the results of
 * its failure target, so reaching a node reports every keyword that ends there.
 */
using System;
using System.Collections.Generic;

namespace Assets.Model.Base.Common.ProfanityFilter
{
	internal static class AcTree
    {
        public static AcTreeNode Build(IEnumerable<string> keywords, bool findFailures, bool addKeywords)
        {
            var root = BuildTransitions(keywords, addKeywords);
            if (findFailures)
                FindFailures(root);
            return root;
        }

        private static AcTreeNode BuildTransitions(IEnumerable<string> keywords, bool addKeywords)
        {
            // The root has no parent, and its space character is a placeholder that is never
            // matched as part of a keyword.
            var root = new AcTreeNode(null, ' ');
            foreach (var keyword in keywords)
            {
                var node = root;
                foreach (var ch in keyword)
                {
                    var next = node.GetTransition(ch);
                    if (next == null)
                    {
                        next = new AcTreeNode(node, ch);
                        node.AddTransition(next);
                    }
                    node = next;
                }

                // A duplicate keyword reaches the same end node and is added to it again.
                node.AddResult(keyword, addKeywords);
            }

            return root;
        }

        /// <summary>
        /// Depth-one nodes fail to the root. Deeper nodes are handled one level at a time, so a
        /// parent's failure link is always set before its children need it. With "he" and "she",
        /// the 'e' under "sh" follows "sh"'s failure to "h", finds 'e' there, and fails to "he". It
        /// inherits "he", so matching "she" also reports "he".
        /// </summary>
        private static void FindFailures(AcTreeNode root)
        {
            var currentLevel = new List<AcTreeNode>();
            if (root.HasTransitions)
            {
                foreach (var node in root.Transitions)
                {
                    node.Failure = root;
                    if (node.HasTransitions)
                        foreach (var subNode in node.Transitions)
                            currentLevel.Add(subNode);
                }
            }

            while (currentLevel.Count != 0)
            {
                var nextLevel = new List<AcTreeNode>();
                foreach (var node in currentLevel)
                {
                    var failure = node.Parent.Failure;
                    var c = node.Char;
                    // Walks up the failure chain until a node has a transition for this character.
                    // If the chain runs out, the node falls back to the root.
                    while (failure != null && !failure.ContainsTransition(c))
                        failure = failure.Failure;
                    if (failure == null)
                        node.Failure = root;
                    else
                    {
                        node.Failure = failure.GetTransition(c);
                        node.AddResult(node.Failure);
                    }

                    if (node.HasTransitions)
                        foreach (var subNode in node.Transitions)
                            nextLevel.Add(subNode);
                }

                currentLevel = nextLevel;
            }

            // The root's own failure link is assigned only after the level walk. The walk relies
            // on the chain ending without it to fall back to the root.
            root.Failure = root;
        }
    }
}
