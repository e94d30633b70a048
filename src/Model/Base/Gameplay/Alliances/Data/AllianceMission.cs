/*
 * One alliance mission with its state, time window, total value and per-user values. Update copies
 * every other field first and updates MissionState last through UpdatableUtils. Only when that
 * call returns true is this mission enqueued on OnMissionChanged, so the queued mission already
 * carries the new dates and values.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class AllianceMission : IUpdatable<AllianceMission>
	{
		[Json("i")]
		public long Id;

		[Json("a")]
		public AllianceMissionState MissionState;

		[Json("s")]
		public AllianceMissionStatsType StatsType;

		[Json("f")]
		public DateTime DateFrom;

		[Json("t")]
		public DateTime DateTo;

		[Json("v")]
		public double Value;

		[Json("u")]
		public Dictionary<long, double> ValueByUser;

		[Json("l")]
		public int LastCompletedStep;

		[Json("n")]
		public List<long> MembersNotNormalized;

		public void Update(UserEditContext user, AllianceMission other)
		{
			Id = other.Id;
			StatsType = other.StatsType;
			DateFrom = other.DateFrom;
			DateTo = other.DateTo;
			Value = other.Value;
			ValueByUser = other.ValueByUser;
			LastCompletedStep = other.LastCompletedStep;
			MembersNotNormalized = other.MembersNotNormalized;

			if (UpdatableUtils.Update(ref MissionState, other.MissionState))
			{
				user.Alliance.Missions.OnMissionChanged.Enqueue(this);
			}
		}

		public int CalcHash()
		{
			return 0;
		}
	}
}
