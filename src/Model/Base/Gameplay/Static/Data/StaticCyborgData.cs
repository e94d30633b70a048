/*
 * Static cyborg limits: daily creations overall, daily creations for other users, and a total cap.
 */
namespace Assets.Model.Base.Gameplay.Static.Data {
	public class StaticCyborgData {
		[Json.Json("c")]
		public int CyborgsCreatedDailyLimit;

		[Json.Json("f")]
		public int CyborgsCreatedForOtherUsersDailyLimit;

		[Json.Json("l")]
		public int CyborgsLimit;
	}
}
