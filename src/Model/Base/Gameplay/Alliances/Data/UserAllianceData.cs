/*
 * The user's own alliance standing, with that user's join requests and invitations held as
 * UserAllianceRequest and UserAllianceInvitation records. Update copies every field from other,
 * sharing lists and dictionaries by reference. It then asks the chat model to refresh its alliance
 * room ids and enqueues OnChanged. CalcHash folds most of these fields into a single int.
 */
using System;
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class UserAllianceInvitation
	{
		[Json("i")]
		public long AllianceId;

		[Json("u")]
		public long InviterUserId;

		[Json("d")]
		public DateTime Date;
	}

	public class UserAllianceRequest
	{
		[Json("i")]
		public long AllianceId;

		[Json("d")]
		public DateTime Date;
	}

	public class UserAllianceData : IUpdatable<UserAllianceData>
	{
		[Json("i")]
		public long? AllianceId;

		[Json("r")]
		public AllianceMemberRankId? RankId;

		[Json("c")]
		public bool CanUseAntigen;

		[Json("w")]
		public bool CanMakeDiplomaticDecisions;
	
		[Json("a")]
		public List<UserAllianceRequest> Requests;

		[Json("n")]
		public List<UserAllianceInvitation> Invitations;

		[Json("mc")]
		public int MobilizersCount;

		[Json("d")]
		public bool MobilizersWasGiven;

		[Json("j")]
		public DateTime? JoinDate;

		[Json("tf")]
		public DateTime? TrialFinishExpectedDate;

		[Json("tfr")]
		public DateTime? TrialFinishedRealDate;

		[Json("g")]
		public bool? AchievementsWereGranted;

		[Json("e")]
		public List<BoughtAllianceExtension> BoughtExtensions;

		[Json("t")]
		public bool IsTrial;

		[Json("u")]
		public int TowerUpdatesToday;

		[Json("v")]
		public DateTime? LeavingDate;

		[Json("o")]
		public long? LastAllianceId;

		[Json("at")]
		public double TroopsTrainedPowerPoints;

		[Json("al")]
		public int RaidLocationsCompleted;

		[Json("ar")]
		public double ResourcesRobbed;

		[Json("ad")]
		public int DailyQuestsCompleted;

		[Json("ak")]
		public long OpponentLossesPowerPoints;

		[Json("ms")]
		public List<AllianceMissionForUser> AllianceMissions;
		
		[Json("cs")]
		public Dictionary<int, AllianceChatRoomData> AllianceChatRooms;
		

		/// <summary>
		/// No event fires per field; the single OnChanged at the end covers the whole replacement.
		/// </summary>
		public void Update(UserEditContext user, UserAllianceData other)
		{
			AllianceId = other.AllianceId;
			RankId = other.RankId;
			CanUseAntigen = other.CanUseAntigen;
			CanMakeDiplomaticDecisions = other.
				CanMakeDiplomaticDecisions;
			MobilizersCount = other.MobilizersCount;
			MobilizersWasGiven = other.MobilizersWasGiven;
			JoinDate = other.JoinDate;
			TrialFinishExpectedDate = other.TrialFinishExpectedDate;
			TrialFinishedRealDate = other.TrialFinishedRealDate;
			AchievementsWereGranted = other.AchievementsWereGranted;
			TowerUpdatesToday = other.TowerUpdatesToday;
			LeavingDate = other.LeavingDate;
			IsTrial = other.IsTrial;

			Requests = other.Requests;
			Invitations = other.Invitations;

			BoughtExtensions = other.BoughtExtensions;
			LastAllianceId = other.LastAllianceId;
			TroopsTrainedPowerPoints = other.TroopsTrainedPowerPoints;
			RaidLocationsCompleted = other.RaidLocationsCompleted;
			ResourcesRobbed = other.ResourcesRobbed;
			DailyQuestsCompleted = other.DailyQuestsCompleted;
			OpponentLossesPowerPoints = other.OpponentLossesPowerPoints;
			AllianceMissions = other.AllianceMissions;
			AllianceChatRooms = other.AllianceChatRooms;
			
			// Called only after every field, including AllianceChatRooms and AllianceId, has been
			// assigned.
			AppModel.Chat.UpdateAllianceRoomIds();

			user.Alliance.OnChanged.Enqueue();
		}

		/// <summary>
		/// Combines the fields by multiplying by 397 and xoring. In the default unchecked context,
		/// int overflow wraps around. Example: hash = 1 gives 1 * 397 ^ 0 = 397.
		/// </summary>
		public int CalcHash()
		{
			// Nullable GetHashCode yields 0 when no value is present, so a null AllianceId starts
			// the hash at 0.
			int hash = AllianceId.GetHashCode();
			hash = hash * 397 ^ RankId.GetHashCode();
			// A bool hashes to 1 for true and 0 for false, so each flag can flip only the lowest
			// bit after the multiply. For example, hash 5 with CanUseAntigen true gives 5 * 397 =
			// 1985, and 1985 ^ 1 = 1984.
			hash = hash * 397 ^ CanUseAntigen.GetHashCode();
			hash = hash * 397 ^ CanMakeDiplomaticDecisions.GetHashCode();
			// Int fields are xored in directly, because an int's hash is its own value.
			hash = hash * 397 ^ MobilizersCount;
			hash = hash * 397 ^ MobilizersWasGiven.GetHashCode();
			hash = hash * 397 ^ JoinDate.GetHashCode();
			hash = hash * 397 ^ AchievementsWereGranted.GetHashCode();
			hash = hash * 397 ^ TowerUpdatesToday;
			hash = hash * 397 ^ LeavingDate.GetHashCode();
			hash = hash * 397 ^ IsTrial.GetHashCode();

			// These lists are hashed through UpdatableUtils.CalcHash, and a null list contributes
			// 0.
			hash = hash * 397 ^ (Requests == null ? 0 : UpdatableUtils.CalcHash(Requests));
			hash = hash * 397 ^ (Invitations == null ? 0 : UpdatableUtils.CalcHash(Invitations));

			hash = hash * 397 ^ (BoughtExtensions == null ? 0 : UpdatableUtils.CalcHash(BoughtExtensions));

			// Gives the same result as the nullable hashing above: a null id contributes 0.
			hash = hash * 397 ^ (LastAllianceId == null ? 0 : LastAllianceId.GetHashCode());

			hash = hash * 397 ^ TroopsTrainedPowerPoints.GetHashCode();
			hash = hash * 397 ^ RaidLocationsCompleted.GetHashCode();
			hash = hash * 397 ^ ResourcesRobbed.GetHashCode();
			hash = hash * 397 ^ DailyQuestsCompleted.GetHashCode();
			hash = hash * 397 ^ OpponentLossesPowerPoints.GetHashCode();
			// List and Dictionary do not override GetHashCode, so these two terms follow the
			// collection instance rather than its contents. Replacing either collection in Update
			// therefore changes the hash even when the items are equal.
			hash = hash * 397 ^ (AllianceMissions == null ? 0 : AllianceMissions.GetHashCode());
			hash = hash * 397 ^ (AllianceChatRooms == null ? 0 : AllianceChatRooms.GetHashCode());

			return hash;
		}
	}
}
