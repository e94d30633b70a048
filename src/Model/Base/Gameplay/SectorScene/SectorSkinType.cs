/*
 * Plain data for a sector skin. It holds the skin's ids and names, its price, defence bonuses,
 * shop and map image URLs, map offset and size, level and count limits, expiry, status and
 * description. The fields carry short JSON keys.
 */
using System;
using Assets.Model.Base.Common.Localization;
using Json;

namespace Assets.Model.Base.Gameplay.SectorScene
{
	public class SectorSkinType
	{
		[JsonAttribute("i")]
		public int Id;

		[JsonAttribute("n")]
		public string Name;

		[JsonAttribute("m")]
		public LocalizedText NameLocalized;

		[JsonAttribute("o")]
		public int Order;

		[JsonAttribute("p")]
		public Common.Resources Price;

		/// <summary>
		/// The two defence values are nullable, so a missing value stays distinct from zero.
		/// </summary>
		[JsonAttribute("d")]
		public int? DefenceBonusPoints;

		[JsonAttribute("di")]
		public int? DefenceIntelligencePoints;

		[JsonAttribute("us")]
		public string UrlShop;

		[JsonAttribute("um")]
		public string UrlMap;

		[JsonAttribute("ox")]
		public int OffsetX;

		[JsonAttribute("oy")]
		public int OffsetY;

		[JsonAttribute("sx")]
		public int SizeX;

		[JsonAttribute("sy")]
		public int SizeY;

		[JsonAttribute("rl")]
		public int RequiredLevel;

		[JsonAttribute("lc")]
		public int LimitCount;

		[JsonAttribute("tm")]
		public bool IsTemporary;

		[JsonAttribute("de")]
		public DateTime DateExpires;

		[JsonAttribute("s")]
		public int Status;

		[JsonAttribute("pt")]
		public string Description;

		[JsonAttribute("t")]
		public LocalizedText DescriptionLocalized;

		/// <summary>
		/// Skin id constant of -1, kept beside the JSON fields and not serialized, because it is a
		/// const.
		/// </summary>
		public const int DefaultId = -1;
	}
}
