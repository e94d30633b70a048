/*
 * Alliance missions, with a MissionsById index that is skipped in Json and that Update refreshes
 * from other's Missions list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class AllianceMissionData : IUpdatable<AllianceMissionData>
	{
		[Json("c")]
		public long CurrentMisssionId = 1;

		[Json("m")]
		public List<AllianceMission> Missions;

		[Json("t")]
		public DateTime? MissionNormalizationTime;

		[JsonSkip]
		public Dictionary<long, AllianceMission> MissionsById;
		
		public void Update(UserEditContext user, AllianceMissionData other)
		{
			CurrentMisssionId = other.CurrentMisssionId;
			MissionNormalizationTime = other.MissionNormalizationTime;

			// ToDictionary throws on a null list or when two missions share an Id.
			var missionsById = other.Missions.ToDictionary(m => m.Id);

			// The first callback raises the alliance-mission-started notification; the Missions
			// list field itself is not reassigned here.
			UpdatableUtils.UpdateAll(user, ref MissionsById, missionsById,
				(u, t) => u.Notifications.AllianceMissionStarted(),
				null
			);
		}

		public int CalcHash()
		{
			return 0;
		}
	}
}
