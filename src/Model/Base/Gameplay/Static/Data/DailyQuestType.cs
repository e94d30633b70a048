/*
 * Static daily quest type with an id, a plain name, a localized name and an icon URL.
 */
using Assets.Model.Base.Common.Localization;

namespace Assets.Model.Base.Gameplay.Static.Data {
	public class DailyQuestType {
		[Json.Json("i")] public int Id;
		[Json.Json("n")] public string Name;
		[Json.Json("l")] public LocalizedText NameLocalized;
		[Json.Json("u")] public string IconUrl;
	}
}
