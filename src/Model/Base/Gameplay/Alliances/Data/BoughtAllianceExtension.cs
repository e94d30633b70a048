/*
 * Links a bought extension id to the alliance it was bought for.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class BoughtAllianceExtension
	{
		[Json("a")]
		public long AllianceId;

		[Json("i")]
		public int ExtensionId;
	}
}
