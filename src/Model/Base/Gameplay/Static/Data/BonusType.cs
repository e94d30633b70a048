/*
 * Static bonus entry: an id and the resources it rewards.
 */
using Assets.Model.Base.Gameplay.Common;

namespace Assets.Model.Base.Gameplay.Static.Data {
	public class BonusType {
		[Json.Json("i")] public int Id;
		[Json.Json("r")] public Resources Reward;
	}
}
