/*
 * Censors text by masking matches from three keyword lists, each compiled into a trie by
 * AcTree.Build: whole words, word starts and word parts. Censor lowercases the text and runs the
 * three searches from the given index, each returning half-open spans or null. It then overwrites
 * every span in a copy of the original text with the stub character. Whole words and word starts
 * share one scan that begins only at word boundaries, while word parts use a failure-link scan
 * that can match anywhere. A list passed as null yields no tree and contributes no results.
 */
namespace Assets.Model.Base.Common.ProfanityFilter
{
	using System.Collections.Generic;
	using System.Text;
	
	public class ProfanityFilter
	{
		/// <summary>
		/// Half-open span [Index, EndIndex) in the text. For example, index 4 and length 3 cover
		/// characters 4 to 6.
		/// </summary>
		private class Result
		{
			public readonly int Index;
			public readonly int EndIndex;

			public Result(int index, int length)
			{
				this.Index = index;
				this.EndIndex = index + length;
			}
		}

		private readonly AcTreeNode _rootWords;
		private readonly AcTreeNode _rootWordStarts;
		private readonly AcTreeNode _rootWordParts;

		public ProfanityFilter(
			IEnumerable<string> words,
			IEnumerable<string> wordStarts,
			IEnumerable<string> wordParts)
		{
			this._rootWords = words != null
				? AcTree.Build(words, false, false)
				: null;
			this._rootWordStarts = wordStarts != null
				? AcTree.Build(wordStarts, false, false)
				: null;
			this._rootWordParts = wordParts != null
				? AcTree.Build(wordParts, true, false)
				: null;
		}

		public string Censor(string text, char stubChar = '*', int index = 0)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}
			// string.ToLower maps character by character, so indices found in the lowered text
			// line up with the original text that gets masked.
			string lowered = text.ToLower();
			List<Result> words = this.FindWords(lowered, index);
			List<Result> wordStarts = this.FindWordStarts(lowered, index);
			List<Result> wordParts = this.FindWordParts(lowered, index);
			
			// FindWordParts returns an empty list, not null, whenever its tree exists, so this
			// early return happens only when there is no word-parts tree.
			if (words == null && wordStarts == null && wordParts == null)
			{
				return text;
			}
			var buffer = new StringBuilder(text);
			HideResults(buffer, words, stubChar);
			HideResults(buffer, wordStarts, stubChar);
			HideResults(buffer, wordParts, stubChar);
			return buffer.ToString();
		}

		private List<Result> FindWords(string text, int index)
		{
			return FindWordsImpl(text, index, this._rootWords, true);
		}

		private List<Result> FindWordStarts(string text, int index)
		{
			return FindWordsImpl(text, index, this._rootWordStarts, false);
		}

		/// <summary>
		/// Follows a single path from the root with no failure links, starting a path only at index
		/// 0 or after a non-letter. When the next character has no transition, the node reached is
		/// reported if checkEndOfWord is false or that character is a separator, and the walk
		/// restarts at root. Example with "ass" as a whole word in "ass hat": indices 0 to 2 walk
		/// a, s, s; at index 3 the space has no transition and is a separator, so Result(0,3) is
		/// added.
		/// </summary>
		private static List<Result> FindWordsImpl(
			string text,
			int index,
			AcTreeNode root,
			bool checkEndOfWord)
		{
			if (root == null)
			{
				return null;
			}
			List<Result> results = null;
			AcTreeNode ptr = root;
			for (; index < text.Length; index++)
			{
				if (ptr == root)
				{
					// Starting only after a non-letter keeps word lists from matching inside a
					// longer word; at root a character without a transition is simply skipped.
					if (index == 0 || IsWordSeparator(text[index - 1]))
					{
						ptr = ptr.GetTransition(text[index]) ?? root;
					}
				}
				else
				{
					var node = ptr.GetTransition(text[index]);
					if (node != null)
					{
						ptr = node;
					}
					else
					{
						if (!checkEndOfWord || IsWordSeparator(text[index]))
						{
							AddResult(ref results, ptr, index);
						}
						// The character that broke the path is not re-examined, so a new match can
						// only begin at a later word boundary.
						ptr = root;
					}
				}
			}
			// Reaching the end of the text counts as the end of a word; index is now text.Length,
			// so the span ends at the last character.
			AddResult(ref results, ptr, index);
			return results;
		}

		/// <summary>
		/// Runs an Aho-Corasick style scan over the word-parts tree. For each character it follows
		/// Failure links until some node has a transition for it, or until it reaches root, where
		/// an unmatched character leaves ptr at root. Every non-root node reached therefore needs a
		/// Failure link. The node's MaxKeywordLength is the match ending at this index: "bad" in
		/// "xbadx" reaches the "bad" node at index 3, giving Result(3-3+1, 3) = Result(1,3).
		/// </summary>
		private List<Result> FindWordParts(string text, int index)
		{
			var root = this._rootWordParts;
			if (root == null)
			{
				return null;
			}
			var results = new List<Result>();
			AcTreeNode ptr = root;
			for (; index < text.Length; index++)
			{
				AcTreeNode transition = null;
				while (transition == null)
				{
					transition = ptr.GetTransition(text[index]);
					if (ptr == root)
					{
						break;
					}
					if (transition == null)
					{
						ptr = ptr.Failure;
					}
				}
				ptr = transition ?? ptr;
				int length = ptr.MaxKeywordLength;
				if (length > 0)
				{
					results.Add(new Result(index - length + 1, length));
				}
			}
			return results;
		}

		private static bool IsWordSeparator(char c)
		{
			return !char.IsLetter(c);
		}

		/// <summary>
		/// Here index is one past the last matched character, so the span starts at index - length;
		/// the list is created on the first hit, so null means no matches.
		/// </summary>
		private static void AddResult(ref List<Result> results, AcTreeNode ptr, int index)
		{
			int length = ptr.MaxKeywordLength;
			if (length == 0)
			{
				return;
			}
			if (results == null)
			{
				results = new List<Result>();
			}
			results.Add(new Result(index - length, length));
		}

		/// <summary>
		/// Overlapping spans from the three lists are masked again without harm; spans must lie
		/// inside the text, which holds because they come from the lowered copy of the same length.
		/// </summary>
		private static void HideResults(StringBuilder text, List<Result> results, char stubChar)
		{
			if (results == null)
			{
				return;
			}
			for (int i = 0; i < results.Count; i++)
			{
				var result = results[i];
				for (int j = result.Index; j < result.EndIndex; j++)
				{
					text[j] = stubChar;
				}
			}
		}
	}
}
