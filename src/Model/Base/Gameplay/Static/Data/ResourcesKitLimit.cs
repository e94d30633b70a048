/*
 * Daily cap on the number of resource kits bought, tied to an upper user level.
 */
namespace Assets.Model.Base.Gameplay.Static.Data {
	public class ResourcesKitLimit {
		[Json.Json("l")] public int UpperUserLevel;
		[Json.Json("d")] public int MaxKitsBoughtPerDay;
	}
}
