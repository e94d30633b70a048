/*
 * Holds one match: the keyword's start index in the searched text and the keyword itself; Empty
 * marks no match with -1 and an empty string.
 */
using System;

namespace Assets.Model.Base.Common.ProfanityFilter
{
	public class AcSearchResult
	{
		public readonly int Index;
		public readonly string Keyword;

		public AcSearchResult(int index, string keyword)
		{
			Index = index;
			Keyword = keyword;
		}

		public static AcSearchResult Empty = new AcSearchResult(-1, string.Empty);

	}
}
