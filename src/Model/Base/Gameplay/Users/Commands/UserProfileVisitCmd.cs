/*
 * Sends a VisitUserProfile command with the visited user's id, routed to the given segment, and on
 * success refreshes the shared user and alliance note stores from the reply. The other reply
 * fields are only deserialized and left to the caller.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Users.Commands
{
	public class UserProfileVisitCmd : GameCmd<long, UserProfileVisitCmd.Output>
	{
		public UserProfileVisitCmd(long userId, int segmentId)
		{
			Init("VisitUserProfile", userId).SetSegment(segmentId);
		}

		protected override void OnOk(Output result)
		{
			AppModel.UserNotes.Update(result.UserNote);
			AppModel.AllianceNotes.Update(result.AllianceNote);
		}


		/// <summary>
		/// Reply body; each field is read from the short JSON key in its attribute, such as "x" for
		/// experience.
		/// </summary>
		public class Output
		{
			[JsonAttribute("t")]
			public UserNote UserNote;

			[JsonAttribute("e")]
			public AllianceNote AllianceNote;

			[JsonAttribute("x")]
			public long Experience;

			[JsonAttribute("a")]
			public List<Achievement> Achievements;

			[JsonAttribute("ra")]
			public long RatingAttackerPoints;

			[JsonAttribute("rd")]
			public long RatingDefenderPoints;

			[JsonAttribute("rr")]
			public long RatingRobberPoints;

			[JsonAttribute("ro")]
			public long RatingOccupantPoints;

			[JsonAttribute("rb")]
			public long RatingRaidsPoints;

			[JsonAttribute("d")]
			public long PlayedDays;
		}
	}
}
