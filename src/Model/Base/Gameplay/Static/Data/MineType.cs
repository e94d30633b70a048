/*
 * Static mine type read from JSON, with a level, a localized name, two image URLs and the resource
 * it yields, plus a kind derived from that resource.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Locations.Mines;

namespace Assets.Model.Base.Gameplay.Static.Data {
	public class MineType {
		[Json.Json("i")] public int TypeId;
		[Json.Json("l")] public int Level;
		[Json.Json("n")] public LocalizedText TypeName;
		[Json.Json("r")] public ResourceTypeId? ResourceType;
		[Json.Json("u")] public string Url;
		[Json.Json("s")] public string SmallUrl;

		/// <summary>
		/// A mine with no resource type is an artifact mine; each of the five listed resources maps
		/// to its own kind, and any other resource throws ArgumentException when Kind is read.
		/// </summary>
		public MineKindId Kind {
			get {
				if (ResourceType == null) {
					return MineKindId.Artifact;
				}
				switch (ResourceType.Value) {
				case ResourceTypeId.Uranium:
					return MineKindId.Uranium;
				case ResourceTypeId.Titanite:
					return MineKindId.Titanite;
				case ResourceTypeId.Money:
					return MineKindId.Money;
				case ResourceTypeId.GoldMoney:
					return MineKindId.GoldMoney;
				case ResourceTypeId.Biochips:
					return MineKindId.Biochips;
				}
				throw new System.ArgumentException("Unknown mine type kind");
			}
		}
	}
}
