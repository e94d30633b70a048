/*
 * Supplies two localization string maps, both empty; each read builds a fresh dictionary, so
 * changing one caller's copy affects no other caller.
 */
using System.Collections.Generic;

namespace Assets.Model.Base
{
	public static class TempLocalization
	{
		public static Dictionary<string, string> Strings
		{
			get
			{
				var result = new Dictionary<string, string>
				{
				};
				return result;
			}
		}

		public static Dictionary<string, string> ForceLocalization
		{
			get
			{
				var result = new Dictionary<string, string>
				{
				};
				return result;
			}
		}
	}
}
