/*
 * Static resource kit with a price, the resources it grants and a user level range from FromLevel
 * to ToLevel.
 */
using Assets.Model.Base.Gameplay.Common;

namespace Assets.Model.Base.Gameplay.Static.Data {
	public class ResourcesKit {
		[Json.Json("i")] public int Id;
		[Json.Json("l")] public int FromLevel;
		[Json.Json("t")] public int ToLevel;
		[Json.Json("p")] public Resources Price;
		[Json.Json("r")] public Resources Resources;
	}
}
