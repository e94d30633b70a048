/*
 * Read-only view of alliance missions and of the current user's contribution to them. InitImpl
 * must run before any lookup: it binds the alliance data and rebuilds the mission list as a
 * dictionary keyed by id, which every lookup then reads. The current mission is the one whose id
 * is one below CurrentMisssionId, and only while it is InProgress. For that mission, progress adds
 * a local difference: the user's own counter for the mission's stat minus the value the alliance
 * achievement data records for that user.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Alliances
{
	public abstract class AllianceMissionWrapperReadOnly	:	IAllianceWrapper
	{
		/// Internal

		protected AllianceGameData			AllianceGameData;
		/// <summary>
		/// Bound once from the user in the constructor, while AllianceGameData stays null until
		/// InitImpl runs.
		/// </summary>
		protected UserGameData				UserGameData;

		protected AllianceMissionWrapperReadOnly( User user )
		{
			UserGameData = user.GameData.MustBeUpdatable();
		}


		/// Interface

		public UserEvent													OnChanged				= new UserEvent	( "AllianceMissionWrapper.OnChanged" );

		public UserEvent<AllianceMission>									OnMissionChanged		= new UserEvent<AllianceMission>	( "AllianceMissionWrapper.OnMissionChanged" );

		void IAllianceWrapper.InitImpl(Alliance alliance)
		{
			AllianceGameData = alliance.GameData.MustBeUpdatable();
			if(	AllianceGameData != null &&
				AllianceGameData.MissionData != null &&
				AllianceGameData.MissionData.Missions != null
			)
			{
				// ToDictionary throws if two missions share an id. Nulling the list afterwards
				// means a later InitImpl on the same data skips this step and keeps the existing
				// dictionary.
				AllianceGameData.MissionData.MissionsById = AllianceGameData.MissionData.Missions.ToDictionary( m => m.Id );
				AllianceGameData.MissionData.Missions = null;
			}
		}

		public IEnumerable<AllianceMission>									GetAllianceMissions		()
		{
			// HasData also treats an empty dictionary as no data, so this returns an empty
			// sequence rather than an empty view.
			if( !HasData() )
			{
				return Enumerable.Empty<AllianceMission>();
			}

			return AllianceGameData.MissionData.MissionsById.Values;
		}

		public AllianceMission												GetAllianceMission		( long id )
		{
			if( !HasData() )
			{
				return null;
			}

			AllianceMission mission;
			AllianceGameData.MissionData.MissionsById.TryGetValue( id, out mission );
			return mission;
		}

		public AllianceMission												GetLastAllianceMission	()
		{
			if( !HasData() )
			{
				return null;
			}

			// Example: with CurrentMisssionId 5 this looks up mission 4, and returns null if no
			// mission has that id.
			return GetAllianceMission( AllianceGameData.MissionData.CurrentMisssionId - 1 );
		}

		public AllianceMission												GetCurrentMission		()
		{
			var lastMission	=	GetLastAllianceMission();

			// Any state other than InProgress counts as no current mission, even when the last
			// mission exists.
			if( lastMission == null || lastMission.MissionState != AllianceMissionState.InProgress)
			{
				return null;
			}
			return lastMission;
		}

		public AllianceMissionForUser										GetUserAllianceMission	( long allianceId, long missionId )
		{
			if( UserGameData.AllianceData == null || UserGameData.AllianceData.AllianceMissions == null )
			{
				return null;
			}

			// Find returns the first entry matching both ids, or null when none does.
			return UserGameData.AllianceData.AllianceMissions.Find( m => m.AllianceId == allianceId && m.MissionId == missionId );
		}

		private bool HasData()
		{
			return	AllianceGameData != null &&
					AllianceGameData.MissionData != null &&
					AllianceGameData.MissionData.MissionsById != null &&
					AllianceGameData.MissionData.MissionsById.Count > 0;
		}

		public double																		GetAllProgress				( AllianceMission mission )
		{
			var currentMission = GetCurrentMission();

			if( currentMission == null )
			{
				return mission.Value;
			}

			// Example: a stored value of 100, a local counter of 30 and an alliance-recorded 20
			// for this user give 110. Other missions return their stored value unchanged.
			return mission.Id == currentMission.Id ?
				mission.Value + GetDiffProgress( currentMission.StatsType ) :
				mission.Value;
		}

		public double																		GetUserProgress				( AllianceMission mission, long userId )
		{
			var currentMission = GetCurrentMission();

			// With no mission in progress every user's progress reads as the stored value.
			if( currentMission == null )
			{
				return TryGetValue( userId, mission.ValueByUser );
			}

			var userValue = TryGetValue( userId, mission.ValueByUser );

			if( mission.Id != currentMission.Id )
			{
				return userValue;
			}

			// Only the local user's entry gets the difference, because GetDiffProgress reads this
			// user's own counters.
			return userId == AppModel.UserId ?
				userValue + GetDiffProgress( currentMission.StatsType ) :
				userValue;
		}
		private double																		GetDiffProgress				( AllianceMissionStatsType type )
		{
			var userProgress	= GetUserProgress		( type );
			var allianceProgress= GetAllianceProgress	( type );
			// The result can be negative when the alliance-recorded value exceeds the local
			// counter.
			return userProgress - allianceProgress;
		}

		private double																		GetUserProgress				( AllianceMissionStatsType type )
		{
			if( UserGameData.AllianceData == null )
			{
				return 0;
			}

			var data = UserGameData.AllianceData;

			switch( type )
			{
				case AllianceMissionStatsType.TroopsTrained:
					// TroopsTrained reads the power points gathered by ProcessBuyTroops rather
					// than a troop count, and TroopsKilled reads opponent losses in power points.
					return data.TroopsTrainedPowerPoints;

				case AllianceMissionStatsType.RaidLocationsCompleted:
					return data.RaidLocationsCompleted;

				case AllianceMissionStatsType.ResourcesRobbed:
					return data.ResourcesRobbed;

				case AllianceMissionStatsType.DailyQuestsCompleted:
					return data.DailyQuestsCompleted;

				case AllianceMissionStatsType.TroopsKilled:
					return data.OpponentLossesPowerPoints;
			}

			// Any stats type outside the five cases contributes 0.
			return 0;
		}

		private double																		GetAllianceProgress			( AllianceMissionStatsType type )
		{
			if( AllianceGameData == null || AllianceGameData.AchievementData == null )
			{
				return 0;
			}

			var data = AllianceGameData.AchievementData;

			switch( type )
			{
				case AllianceMissionStatsType.TroopsTrained:
					// Each case reads the alliance's per-user map at AppModel.UserId, matching the
					// local counter chosen in the other GetUserProgress.
					return TryGetValue( AppModel.UserId, data.TroopsTrainedByUser );

				case AllianceMissionStatsType.RaidLocationsCompleted:
					return TryGetValue( AppModel.UserId, data.RaidLocationsCompletedByUser );

				case AllianceMissionStatsType.ResourcesRobbed:
					return TryGetValue( AppModel.UserId, data.ResourcesRobbedByUser );

				case AllianceMissionStatsType.DailyQuestsCompleted:
					return TryGetValue( AppModel.UserId, data.DailyQuestsCompletedByUser );

				case AllianceMissionStatsType.TroopsKilled:
					return TryGetValue( AppModel.UserId, data.OpponentLossesPowerPointsByUser );
			}

			return 0;
		}

		/// <summary>
		/// Returns default(T), which is 0 for double, both when the map is null and when the key is
		/// missing.
		/// </summary>
		private T																		TryGetValue<T>				( long key, Dictionary<long, T> dict )
		{
			if( dict == null )
			{
				return default(T);
			}

			T value;

			dict.TryGetValue( key, out value );

			return value;
		}



	}
}
