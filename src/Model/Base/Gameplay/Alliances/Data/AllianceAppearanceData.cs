/*
 * Short name, description, extended description and logo string of an alliance, each under a
 * one-letter Json key.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class AllianceAppearanceData
	{
		[Json("s")]
		public string ShortName;

		[Json("d")]
		public string Description;

		[Json("e")]
		public string ExtendedDescription;

		[Json("f")]
		public string Logo;
	}
}
