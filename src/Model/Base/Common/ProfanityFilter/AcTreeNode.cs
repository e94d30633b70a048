/*
 * Holds one node of a character trie used for keyword matching. Each node keeps the character that
 * led to it and its parent. It also has a child map keyed by character, created on first use, and
 * a public Failure link that other code assigns. Builders add children with AddTransition and
 * record matches with the two AddResult overloads. A node then reports the longest keyword length
 * and the distinct keywords it has collected.
 */
namespace Assets.Model.Base.Common.ProfanityFilter
{
	using System.Collections.Generic;
	public class AcTreeNode
	{
		public AcTreeNode Parent
		{
			get;
			private set;
		}

		public bool HasTransitions
		{
			get
			{
				return _transitions != null;
			}
		}

		/// <summary>
		/// Reads the child map directly, and that map exists only after the first AddTransition
		/// call, so callers check HasTransitions first.
		/// </summary>
		public Dictionary<char, AcTreeNode>.ValueCollection Transitions
		{
			get
			{
				return this._transitions.Values;
			}
		}

		/// <summary>
		/// Stays 0 until an AddResult call raises it, so 0 means no keyword was recorded here;
		/// matchers subtract it from a position to find where a match starts.
		/// </summary>
		public int MaxKeywordLength
		{
			get;
			private set;
		}

		public char Char
		{
			get;
			private set;
		}

		public bool HasKeywords
		{
			get
			{
				return _keywords != null;
			}
		}

		public IEnumerable<string> Keywords
		{
			get
			{
				return this._keywords;
			}
		}

		private List<string> _keywords;

		public AcTreeNode Failure;

		private Dictionary<char, AcTreeNode> _transitions;

		public AcTreeNode(AcTreeNode parent, char c)
		{
			this.Char = c;
			this.Parent = parent;
		}

		public void AddTransition(AcTreeNode node)
		{
			if (_transitions == null)
			{
				this._transitions = new Dictionary<char, AcTreeNode>();
			}
			// Dictionary.Add throws if a child with the same Char is already present, so each
			// character may be added once per node.
			this._transitions.Add(node.Char, node);
		}

		public AcTreeNode GetTransition(char c)
		{
			if (_transitions == null)
			{
				return null;
			}
			AcTreeNode node;
			return this._transitions.TryGetValue(c, out node) ? node : null;
		}

		public bool ContainsTransition(char c)
		{
			return _transitions != null && this._transitions.ContainsKey(c);
		}

		/// <summary>
		/// Copies another node's results into this one: the length is raised even when that node
		/// has no keywords, and its keywords are appended only if not already present (a linear
		/// Contains check).
		/// </summary>
		public void AddResult(AcTreeNode node)
		{
			if (this.MaxKeywordLength < node.MaxKeywordLength)
			{
				this.MaxKeywordLength = node.MaxKeywordLength;
			}
			if (node._keywords == null)
			{
				return;
			}
			if (_keywords == null)
			{
				this._keywords = new List<string>();
			}
			foreach (var keyword in node._keywords)
			{
				if (!this._keywords.Contains(keyword))
				{
					this._keywords.Add(keyword);
				}
			}
		}

		/// <summary>
		/// With addKeyword false only the length is recorded, so a node can report a match length
		/// without listing the keyword text.
		/// </summary>
		public void AddResult(string result, bool addKeyword)
		{
			if (this.MaxKeywordLength < result.Length)
			{
				this.MaxKeywordLength = result.Length;
			}
			if (!addKeyword)
			{
				return;
			}
			if (_keywords == null)
			{
				this._keywords = new List<string>();
			}
			else if (this._keywords.Contains(result))
			{
				return;
			}
			this._keywords.Add(result);
		}
	}
}
