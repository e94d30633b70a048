/*
 * Static artifact settings: limits on active artifacts and on permanent and temporary storage, the
 * temporary storage lifetime in days, slot prices in gold and friend count tables per slot.
 */
namespace Assets.Model.Base.Gameplay.Static.Data {
	public class StaticArtifactData {
		[Json.Json("n")] public int ActiveArtifactsNumberByKind;
		[Json.Json("t")] public int MaxTemporaryStorageSize;
		[Json.Json("s")] public int MaxStorageSize;
		[Json.Json("ts")] public double TemporaryStorageLiveDays;
		[Json.Json("a")] public int MaxActiveArtifactsNumber;
		[Json.Json("p")] public int StorageSlotGoldMoneyPrice;
		[Json.Json("x")] public int[] FriendsNumberPerStorageSlot;
		[Json.Json("y")] public int ActiveSlotGoldMoneyPrice;
		[Json.Json("z")] public int[] FriendsNumberPerActiveSlot;
	}
}
