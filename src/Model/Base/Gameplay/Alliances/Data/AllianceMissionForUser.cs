/*
 * A user's view of one alliance mission: alliance id, mission id, state and last completed step.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class AllianceMissionForUser
	{
		[Json("a")]
		public long AllianceId;

		[Json("m")]
		public long MissionId;

		[Json("s")]
		public AllianceMissionState State;

		[Json("l")]
		public int LastCompletedStep;
	}
}
