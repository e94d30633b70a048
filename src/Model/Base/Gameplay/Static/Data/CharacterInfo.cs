/*
 * Static description of a playable character read from JSON: its id, race, gender, price in
 * resources, and localized name and description.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Common.Localization;

namespace Assets.Model.Base.Gameplay.Static.Data {
	public class CharacterInfo {
		[Json.Json("i")]
		public int Id;
		[Json.Json("r")]
		public Race CharacterRace;
		[Json.Json("g")]
		public Gender CharacterGender;
		[Json.Json("p")]
		public Resources Price;
		[Json.Json("n")]
		public LocalizedText Name;
		[Json.Json("d")]
		public LocalizedText Description;
	}
}
