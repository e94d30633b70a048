/*
 * Provides one shared filter and name validators that combine length and first-character rules
 * with a check that censoring leaves the text unchanged. Alliance short names skip the filter and
 * are checked against a fixed blocklist instead.
 */
namespace Assets.Model.Base.Common.ProfanityFilter
{
	using System.Collections.Generic;
	using System.Linq;
	
	public static class ProfanityManager
	{
		/// <summary>
		/// Built during type initialization, so the string resources must be available before any
		/// member is first used; a failure here makes every later use throw
		/// TypeInitializationException.
		/// </summary>
		private static readonly ProfanityFilter Filter = ProfanityFilterFactory.Build();
		/// <summary>
		/// Input is lowercased before lookup, so entries only need their lowercase forms.
		/// </summary>
		private static readonly HashSet<string> ForbiddenAllianceShortNames = new HashSet<string>()
		{
			"eb", "as", "@s", 
			"xui", "xu1", "xuy", "hui", "hu1", "huy", "hyi", "hu1", "hu9", "xu9", "hy9", "xy9", "xyi", 
			"xu1", "hu1", "xy1", "hy1",
			"bla", "bl@", "b1a", "b1@",
			"eba", "eb@",
			"fuc",
			"ass", "@ss",
			"sex", "$ex",
			"dic", "dik", "d1c", "d1k",
			"pus",
			"wtf",
			"kut",
			"ruk",
			"bum",
			"cum",
			"fag",
			"gay", "gey", "g@y",
			"jap", "j@p",
			"wop", "w0p",
			"loh", "l0h", "l0x",
			"lox",
			"bl9", "b19",
			"jop", "j0p",
			"yeb",
			"a$$", "@$$"
		};

		public static string Censor(string text)
		{
			return Filter.Censor(text);
		}

		public static bool Check(string text)
		{
			// True when no span was masked; Censor returns the same string on no match, and a null
			// text returns null, which also compares equal.
			return Filter.Censor(text) == text;
		}

		/// <summary>
		/// Accepts 3 to 15 characters with no leading space and no '#' or '№', so "ab" and "#abc"
		/// both fail before the filter runs.
		/// </summary>
		public static bool CheckUserName(string text)
		{
			return !string.IsNullOrEmpty(text) &&
			       3 <= text.Length && text.Length <= 15 &&
			       text[0] != ' ' &&
			       text.IndexOfAny(new char[] { '#', '№' }) == -1 &&
			       Check(text);
		}

		/// <summary>
		/// Needs at least one character, with no lower length bound beyond that.
		/// </summary>
		public static bool CheckChatName(string text)
		{
			return !string.IsNullOrEmpty(text) &&
			       text.Length <= 16 &&
				   text[0] != ' ' &&
			       Check(text);
		}

		/// <summary>
		/// A null name is rejected first; an empty one fails the 3-to-20 length check.
		/// </summary>
		public static bool CheckAllianceName(string text)
		{
			return text != null &&
			       3 <= text.Length && text.Length <= 20 &&
			       text[0] != ' ' &&
			       Check(text);
		}

		/// <summary>
		/// The range '!' to '~' is printable ASCII without space, so spaces and non-ASCII letters
		/// fail; "Eb" is lowercased to "eb" and found in the blocklist.
		/// </summary>
		public static bool CheckAllianceShortName(string text)
		{
			if (text == null || (text.Length != 2 && text.Length != 3))
			{
				return false;
			}
			return text.All(c => '!' <= c && c <= '~') 
				&& !ForbiddenAllianceShortNames.Contains(text.ToLower());
		}
	}
}
