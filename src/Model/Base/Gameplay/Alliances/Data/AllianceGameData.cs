/*
 * Full game state of an alliance, grouped into section objects. Update replaces the revision,
 * deletion flags, times and six sections by reference. It then merges five sections (membership,
 * known alliances, permissions, missions and towers) through UpdatableUtils, so their own Update
 * methods run and raise their events. It finishes by enqueueing the chat-rooms and
 * alliance-changed events on every call.
 */
using System;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class AllianceGameData : IUpdatable<AllianceGameData>
	{
		[Json("r")]
		public long Revision;

		[Json("d")]
		public bool DeletionInProgress;

		[Json("c")]
		public bool DeletionCannotBeCancelled;

		[Json("b")]
		public DateTime? CreationTime;

		[Json("e")]
		public DateTime? DeletionTime;

		[Json("a")]
		public AllianceAppearanceData AppearanceData;

		[Json("m")]
		public AllianceMembershipData MembershipData;

		[Json("x")]
		public AllianceDiplomacyData DiplomacyData;

		[Json("w")]
		public KnownAllianceData KnownAllianceData;

		[Json("t")]
		public AllianceTowerData TowerData;

		[Json("h")]
		public AllianceAchievementData AchievementData;

		[Json("y")]
		public AllianceMessageData MessageData;

		[Json("n")]
		public AllianceAcademyData AcademyData;

		[Json("p")]
		public AlliancePermissionData PermissionData;

		[Json("k")]
		public AllianceMissionData MissionData;

		[Json("q")]
		public AllianceChatData ChatData;

		public void Update(UserEditContext user, AllianceGameData other)
		{
			Revision = other.Revision;
			DeletionInProgress = other.DeletionInProgress;
			DeletionCannotBeCancelled = other.DeletionCannotBeCancelled;
			CreationTime = other.CreationTime;
			DeletionTime = other.DeletionTime;

			// These sections are taken by reference from other, so both objects share them
			// afterwards, and none of them raises its own event here.
			AppearanceData = other.AppearanceData;
			DiplomacyData = other.DiplomacyData;
			AchievementData = other.AchievementData;
			MessageData = other.MessageData;
			AcademyData = other.AcademyData;
			ChatData = other.ChatData;

			UpdatableUtils.Update(user, ref MembershipData, other.MembershipData, null);
			UpdatableUtils.Update(user, ref KnownAllianceData, other.KnownAllianceData, null);
			UpdatableUtils.Update(user, ref PermissionData, other.PermissionData, null);
			UpdatableUtils.Update(user, ref MissionData, other.MissionData, null);
			UpdatableUtils.Update(user, ref TowerData, other.TowerData, null);

			// Enqueued after all merges and without any change check, so listeners are signalled
			// even when nothing differed.
			user.Alliance.Chat.OnRoomsChanged.Enqueue();
			user.Alliance.OnChanged.Enqueue();
		}

		public int CalcHash()
		{
			return 0;
		}
	}
}
