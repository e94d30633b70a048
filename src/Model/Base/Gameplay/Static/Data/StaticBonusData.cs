/*
 * Static list of bonus types, each with an id and a reward.
 */
using System.Collections.Generic;

namespace Assets.Model.Base.Gameplay.Static.Data {
	public class StaticBonusData {
		[Json.Json("t")] public List<BonusType> BonusTypes;
	}
}
