/*
 * Builds the text and the summary figures that advisers' mail reports show for game messages.
 * GetReportText switches on the message type and fills a localization key with names taken from
 * the message, from the global note tables on AppModel and from static data. Battle messages go
 * through GetBattleMessage, which works out the viewer's role and hands off to one of the
 * role-specific builders. GetMilitaryDetails turns troop losses or reinforcements into power
 * figures and keeps each result in a static cache keyed by message id. Throughout, a negative user
 * id stands for a location, and its note is found under the negated id in AppModel.LocationNotes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Technologies;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems
{
	public static class AdvisersReportHelper
	{
		/// <summary>
		/// Cache of computed military details, keyed by message header id. Entries are added by
		/// GetMilitaryDetails and nothing in this class removes them, so a message id keeps its
		/// first computed result for later calls, whatever user is passed.
		/// </summary>
		private static readonly Dictionary<long, MilitaryDetails> MilitaryReportDetailses = new Dictionary<long, MilitaryDetails>();

		/// <summary>
		/// Groups the notes a report may point to. At most one of the three fields is set by the
		/// builders in this class, and any of them may be left null.
		/// </summary>
		public struct Notes
		{
			public UserNote UserNote;
			public RaidLocation RaidLocation;
			public LocationNote LocationNote;
			public bool IsMorgana
			{
				get
				{
					// True when no note was found at all, which is the case the report treats as
					// IsMorgana.
					return UserNote == null && RaidLocation == null && LocationNote == null;
				}
			}
		}

		/// <summary>
		/// Returns the cached details when the message id was seen before; otherwise it derives the
		/// state and two power strings and stores them before returning.
		/// </summary>
		public static MilitaryDetails GetMilitaryDetails(UserReadContext user, Message message)
		{
			MilitaryDetails res;
			if (MilitaryReportDetailses.TryGetValue(message.Header.Id, out res))
				return res;

			// A battle result becomes Win or Lose through GetWonState; every other message type
			// becomes Reinforcement. For example, a BattleResult that GetWonState rates false
			// yields Lose.
			var state = message.Body.TypeId == MessageTypeId.BattleResult ? GetWonState(message) ? MilitaryReportItemContext.States.Win : MilitaryReportItemContext.States.Lose : MilitaryReportItemContext.States.Reinforcement;
			string leftValue;
			var rightValue = string.Empty;

			if (state == MilitaryReportItemContext.States.Reinforcement)
			{
				// Reinforcements show the arriving troops' defence power computed from this user's
				// own troop stats, so 37 power becomes "+37".
				leftValue = string.Format("+{0}", GetTroopsPower(message.Body.Troops, false, user));
			}
			else
			{
				// Whether the given user is the attacking side decides which side's losses are
				// weighed by attack power and which by defence.
				var attacker = message.Body.BattleResult.AttackerUserId == user.Id;
				var isSpy = message.Body.BattleResult.AttackerTroopsOrder == TroopsOrderId.Intelligence;
				// Opponent losses use base level-1 stats because no user context is passed, while
				// the user's own losses use that user's troop powers.
				leftValue = GetLossesTroopsStringValue(message.Body.BattleResult.OpponentTroopsLosses, !attacker, null, isSpy);
				rightValue = GetLossesTroopsStringValue(message.Body.BattleResult.TroopsLosses, attacker, user, isSpy);
			}

			// The opponent-loss string is stored in RightValue and the user's own-loss string in
			// LeftValue.
			res = new MilitaryDetails { State = state, RightValue = leftValue, LeftValue = rightValue };
			// Reached only when TryGetValue missed, so within this call the id is not yet present
			// and Add does not hit a duplicate key.
			MilitaryReportDetailses.Add(message.Header.Id, res);

			return res;
		}

		/// <summary>
		/// Picks a localization key per message type and passes it the names it needs. Types not
		/// listed in the switch leave the text empty. Double spaces are then collapsed, since
		/// helpers such as GetSectorPrefix can supply an empty argument.
		/// </summary>
		public static string GetReportText(Message message)
		{
			if (message == null)
				throw new NullReferenceException("Message is null");

			var messageBody = string.Empty;
			// Location notes are looked up by the negated id when a message party id is negative.
			var notes =  AppModel.LocationNotes;

			switch (message.Body.TypeId)
			{
				case MessageTypeId.TechnologyResearched:
					messageBody = Localizer.Instance.Localize("tools-adviserReports-MessageInfo13", GetTechName(message));
					break;
				case MessageTypeId.RaidLocationAdded:
					messageBody = Localizer.Instance.Localize("tools-adviserReports-MessageInfo24");
					break;
				case MessageTypeId.DrawingPartResearched:
					messageBody = Localizer.Instance.Localize("tools-adviserReports-MessageInfo17", GetTechName(message), GetTechPartName(message));
					break;
				case MessageTypeId.ReinforcmentArrived:
				{
					// With RefUserId set the report is about another user, so the text names that
					// user as the ally and picks the key by whether the ally sent or received the
					// troops.
					if (message.Header.RefUserId.HasValue)
					{
						if (message.Body.UserIdFrom == message.Header.RefUserId)
							messageBody = Localizer.Instance.Localize("tools-adviserReports-MessageInfo3", GetAllyName(message), GetSectorPrefix(message), GetUserName(message));
						else if (message.Body.UserIdTo == message.Header.RefUserId)
							messageBody = Localizer.Instance.Localize("tools-adviserReports-MessageInfo4", GetUserName(message), GetAllyName(message));
					}
					else
					{
						// Without RefUserId the current user is the point of view; when neither
						// party is the current user no key matches and the text stays empty.
						if (message.Body.UserIdFrom == AppModel.UserId)
							messageBody = Localizer.Instance.Localize("tools-adviserReports-MessageInfo1", GetSectorPrefix(message), GetUserName(message));
						else if (message.Body.UserIdTo == AppModel.UserId)
							messageBody = Localizer.Instance.Localize("tools-adviserReports-MessageInfo2", GetUserName(message));
					}
					break;
				}
				case MessageTypeId.TroopsSentBack:
					messageBody = Localizer.Instance.Localize("tools-adviserReports-MessageInfo5", GetUserName(message));
					break;
				case MessageTypeId.BattleResult:
					messageBody = GetBattleMessage(message);
					break;
				case MessageTypeId.AllianceInvited:
					messageBody = Localizer.Instance.Localize("tools-adviserReports-MessageInfo18", GetUserName(message), GetAllianceName(message));
					break;
				case MessageTypeId.AllianceRequestAccepted:
					messageBody = Localizer.Instance.Localize("tools-adviserReports-MessageInfo19", GetUserName(message), GetAllianceName(message));
					break;
				case MessageTypeId.AllianceMemberAdded:
					// Unlike the other cases, this key's text is formatted with string.Format
					// after localizing, not by passing arguments to Localize.
					messageBody = string.Format(Localizer.Instance.Localize("tools-adviserReports-MessageInfo25"), GetUserName(message));
					break;
				case MessageTypeId.AllianceRequestDeclined:
					messageBody = Localizer.Instance.Localize("tools-adviserReports-MessageInfo20", GetUserName(message), GetAllianceName(message));
					break;
				case MessageTypeId.ResourcesArrived:
				    LocationNote location;
					// The arrival counts as received by the current user only when both party ids
					// exist and the target is the current user; otherwise the sender-side key is
					// used.
					if (message.Body.UserIdTo.HasValue && message.Body.UserIdFrom.HasValue &&
						message.Body.UserIdTo == AppModel.UserId)
					{
						if (message.Body.UserIdFrom < 0)
						{
							// A negative sender id is a location: UserIdFrom = -7 reads
							// LocationNotes[7]. A location without MineInfo, or with no note,
							// selects a different key from one that has it.
							location = notes[-message.Body.UserIdFrom.Value];
							messageBody = Localizer.Instance.Localize(location == null || location.MineInfo == null ? "tools-adviserReports-MessageInfo23" : "tools-adviserReports-MessageInfo6");
						}
						else
						{
							messageBody = Localizer.Instance.Localize("tools-adviserReports-MessageInfo7", GetUserName(message));
						}
					}
					else
					{
						messageBody = Localizer.Instance.Localize("tools-adviserReports-MessageInfo8", GetUserName(message));
					}
					break;
				case MessageTypeId.AllianceAchievementCompleted:
					messageBody = Localizer.Instance.Localize("tools-adviserReports-AllianceAchievementCompleted",
						GetAllianceAchievementName(message), GetAllianceAchievementLevel(message));
					break;
				case MessageTypeId.AllianceRemoved:
					messageBody = Localizer.Instance.Localize("tools-adviserReports-MessageInfo21", GetUserName(message), GetAllianceName(message));
					break;
				case MessageTypeId.AllianceMemberDeleted:
					messageBody = Localizer.Instance.Localize("tools-adviserReports-MessageInfo26", GetUserName(message));
					break;
				case MessageTypeId.AllianceRankChanged:
					messageBody = Localizer.Instance.Localize("tools-adviserReports-MessageInfo22", GetUserName(message), GetAllianceName(message), GetAllianceRank(message));
					break;
				case MessageTypeId.AllianceMemberRankChanged:
					messageBody = Localizer.Instance.Localize("tools-adviserReports-MessageInfo27", GetUserName(message), GetAllianceRank(message));
					break;
				case MessageTypeId.TeleportationFailed:
					// Teleportation texts show map positions formatted by LocationsHelper rather
					// than user names.
					messageBody = Localizer.Instance.Localize("tools-adviserReports-teleportationFailed", LocationsHelper.GetMapPosString(message.Body.ToMapPos));
					break;
				case MessageTypeId.TeleportationSucceeded:
					messageBody = Localizer.Instance.Localize("tools-adviserReports-teleportationSucceeded",
						LocationsHelper.GetMapPosString(message.Body.ToMapPos), LocationsHelper.GetMapPosString(message.Body.FromMapPos));
					break;
				case MessageTypeId.TeleportationTargetHasMoved:
					messageBody = Localizer.Instance.Localize("tools-adviserReports-teleportationTargetHasMoved", LocationsHelper.GetMapPosString(message.Body.ToMapPos));
					break;
				case MessageTypeId.TeleportationTargetIsInactive:
					messageBody = Localizer.Instance.Localize("tools-adviserReports-teleportationTargetIsInactive");
					break;
			}

			// Looping is required because one Replace pass can leave pairs behind: four spaces
			// become two, and only a second pass makes them one.
			while (messageBody.IndexOf("  ") >= 0)
				messageBody = messageBody.Replace("  ", " ");

			return messageBody;
		}

		/// <summary>
		/// A robbery needs a user sector with a strictly positive owner id and the Robbery order.
		/// </summary>
		public static bool IsRobbery(this BattleResult br)
		{
			return br != null && br.SectorTypeId == MapObjectTypeId.UserOrLocation && br.SectorUserId > 0 && br.AttackerTroopsOrder == TroopsOrderId.Robbery;
		}

		/// <summary>
		/// True whenever an intelligence result is present or the attacking order was Intelligence.
		/// </summary>
		public static bool IsIntelligence(this BattleResult br)
		{
			return br != null && (br.IntelligenceResult != null
				|| br.IntelligenceResult == null && br.AttackerTroopsOrder == TroopsOrderId.Intelligence);
		}

		/// <summary>
		/// Unlike IsRobbery, an owner id of zero also counts here.
		/// </summary>
		public static bool IsUserSector(this BattleResult br)
		{
			return br != null && br.SectorTypeId == MapObjectTypeId.UserOrLocation && br.SectorUserId >= 0;
		}

		/// <summary>
		/// Negative sector owner ids mark locations; a location counts as a mine when its note
		/// exists and is not a tower.
		/// </summary>
		public static bool IsMineLocation(this BattleResult br)
		{
			if (br == null || br.SectorTypeId != MapObjectTypeId.UserOrLocation || br.SectorUserId >= 0)
				return false;
			// For example SectorUserId = -12 looks up LocationNotes[12].
			var location = AppModel.LocationNotes[-br.SectorUserId];
			return location != null && !location.IsTower;
		}

		public static bool IsRaidLocation(this BattleResult br)
		{
			return br != null && br.SectorTypeId == MapObjectTypeId.RaidLocation;
		}

		/// <summary>
		/// Mirrors IsMineLocation but requires the location note to be a tower.
		/// </summary>
		public static bool IsTowerLocation(this BattleResult br)
		{
			if (br == null || br.SectorTypeId != MapObjectTypeId.UserOrLocation || br.SectorUserId >= 0)
				return false;
			var location = AppModel.LocationNotes[-br.SectorUserId];
			return location != null && location.IsTower;
		}

		/// <summary>
		/// Decides whether the battle counts as won from the viewer's side. A viewer on the
		/// attacking side or among the supporters wins when AttackerWon is true; anyone else wins
		/// when it is false.
		/// </summary>
		public static bool GetWonState(Message message)
		{
			if (message == null)
				throw new NullReferenceException("Message is null");

			var br = message.Body.BattleResult;
			if (br == null)
				throw new NullReferenceException("BattleResul must be not null");

			// RefUserId, when set, replaces the current user as the viewer, so reports about
			// allies are judged from the ally's side.
			var userId = message.Header.RefUserId ?? AppModel.UserId;
			var attacker = userId == br.AttackerUserId;
			// Supporters may be null, which is treated as having no supporters. Example: viewer is
			// a supporter and AttackerWon is false, so the result is false.
			var reinforcement = br.Supporters != null && br.Supporters.Any(s => s.UserId == userId);
			return ((attacker || reinforcement) && br.AttackerWon) || (!attacker && !reinforcement && !br.AttackerWon);
		}

		/// <summary>
		/// Finds the note of the other party a report refers to. Non-battle messages choose a party
		/// id from the sender and receiver; battle messages choose between raid locations, the
		/// sector owner and the attacking user. Negative ids resolve to location notes, others to
		/// user notes.
		/// </summary>
		public static Notes GetNotes(Message message)
		{
			if (message == null)
				throw new NullReferenceException("Message is null");

			var res = new Notes();

			if (message.Body.TypeId != MessageTypeId.BattleResult)
			{
				long? locationId = null;
				// With RefUserId set, the id picked is the one equal to RefUserId, whichever of
				// sender or receiver that is.
				if (message.Header.RefUserId != null)
				{
					if (message.Body.UserIdFrom == message.Header.RefUserId)
						locationId = message.Body.UserIdFrom;
					else if (message.Body.UserIdTo == message.Header.RefUserId)
						locationId = message.Body.UserIdTo;
				}
				else
				{
					// Troops sent back from a location (negative sender) point to the receiving
					// user instead.
					if (message.Body.TypeId == MessageTypeId.TroopsSentBack && message.Body.UserIdFrom != null && message.Body.UserIdFrom < 0)
						locationId = message.Body.UserIdTo;
					else
					{
						// Otherwise the party that is not the current user is chosen; if the
						// current user is neither, nothing is picked here.
						if (message.Body.UserIdFrom == AppModel.UserId)
							locationId = message.Body.UserIdTo;
						else if (message.Body.UserIdTo == AppModel.UserId)
							locationId = message.Body.UserIdFrom;
					}

					// ChangedUserId is the next fallback, used when no party was chosen.
					if (locationId == null && message.Body.ChangedUserId != null)
						locationId = message.Body.ChangedUserId;
				}

				// The receiver id is the last fallback; if it is also null an empty Notes is
				// returned.
				locationId = locationId ?? message.Body.UserIdTo;

				if (locationId == null)
					return res;
				else if (locationId != null && locationId < 0)
					res.LocationNote = AppModel.LocationNotes[-locationId.Value];
				else
					res.UserNote = AppModel.UserNotes[locationId.Value];
			}
			else
			{
				// For reports about another user, the battle points to that user's own note.
				if (message.Header.RefUserId != null)
					res.UserNote = AppModel.UserNotes[message.Header.RefUserId.Value];
				else
				{
					var br = message.Body.BattleResult;
					var isUserReport = message.Header.RefUserId != null;
					var userId = message.Header.RefUserId ?? AppModel.UserId;
					var attacker = userId == br.AttackerUserId;
					var isDefense = attacker && br.SectorUserId == br.DefenderUserId;
					var isAttack = attacker && !(br.SectorUserId == br.DefenderUserId);

					// Raid battles seen by the current user are matched to one of the user's raid
					// locations: the attacking id when the user did not attack, otherwise the
					// defender id.
					if (br.SectorTypeId == MapObjectTypeId.RaidLocation && !isUserReport)
					{
						// The user read context is disposed as soon as the lookup is done, so the
						// found location is used after the using block.
						using (var user = AppModel.ReadUserOrUseCurrent())
						{
							res.RaidLocation = user.Raids.Locations.FirstOrDefault(
								location => location.Id == (!attacker ? br.AttackerUserId : br.DefenderUserId));
						}
					}
					else
					{
						// When the viewer did not attack, the attacking side is shown; when the
						// viewer attacked, the sector owner is shown. A negative result reads a
						// location note.
						var shownId = !isDefense && !isAttack ? message.Body.BattleResult.AttackerUserId : message.Body.BattleResult.SectorUserId;
						if (shownId < 0)
							res.LocationNote = AppModel.LocationNotes[-shownId];
						else
							res.UserNote = AppModel.UserNotes[shownId];
					}
				}
			}

			return res;
		}

		/// <summary>
		/// Returns the note for the attacking side. A negative AttackerUserId is a location and is
		/// kept only when it has mine info; in a raid the user's own note is returned unless the
		/// raid location is of Defensive kind.
		/// </summary>
		public static Notes GetAttackerNotes(UserReadContext user, Message message)
		{
			if (message == null)
				throw new NullReferenceException("Message is null");

			var br = message.Body.BattleResult;
			if (br == null)
				throw new NullReferenceException("BattleResul must be not null");

			var res = new Notes();
			if (br.AttackerUserId < 0) //mine
			{
				var location = AppModel.LocationNotes[-br.AttackerUserId];
				if (location != null && location.MineInfo != null)
					res.LocationNote = location;
			}
			else if (br.SectorTypeId == MapObjectTypeId.RaidLocation)
			{
				// The raid location is matched by SectorUserId within the passed user's raids; if
				// none is found the result stays empty.
				var raidLocation = user.Raids.Locations.FirstOrDefault(l => l.Id == br.SectorUserId);
				if (raidLocation != null && raidLocation.Type.KindId != RaidLocationKindId.Defensive)
					res.UserNote = AppModel.UserNotes[user.Id];
			}
			else
			{
				res.UserNote = AppModel.UserNotes[br.AttackerUserId];
			}
			return res;
		}

		/// <summary>
		/// Returns the note for the defending side, mirroring GetAttackerNotes with the Defensive
		/// check reversed.
		/// </summary>
		public static Notes GetDefenderNotes(UserReadContext user, Message message)
		{
			if (message == null)
				throw new NullReferenceException("Message is null");

			var br = message.Body.BattleResult;
			if (br == null)
				throw new NullReferenceException("BattleResul must be not null");

			var res = new Notes();
			var userId = message.Header.RefUserId ?? AppModel.UserId;
			// Outside raids, a viewer who is neither sector owner, defender nor attacking side
			// gets their own note back.
			if (br.SectorTypeId != MapObjectTypeId.RaidLocation && br.SectorUserId != userId && br.DefenderUserId != userId && br.AttackerUserId != userId)
			{
				res.UserNote = AppModel.UserNotes[userId];
			}
			else
			{
				// A negative defender id is a location; without mine info the owner of
				// DefenderAllianceId is used if that alliance note exists.
				if (br.DefenderUserId < 0) //mine
				{
					var location = AppModel.LocationNotes[-br.DefenderUserId];
					if (location != null && location.MineInfo != null)
						res.LocationNote = location;
					else
					{
						if (br.DefenderAllianceId != null)
						{
							var alliance = AppModel.AllianceNotes[br.DefenderAllianceId.Value];
							if (alliance != null)
								res.UserNote = AppModel.UserNotes[alliance.OwnerUserId];
						}
					}
				}
				else if (br.SectorTypeId == MapObjectTypeId.RaidLocation)
				{
					// In a raid, the user's own note is returned only for a Defensive raid
					// location.
					var raidLocation = user.Raids.Locations.FirstOrDefault(l => l.Id == br.SectorUserId);
					if (raidLocation != null && raidLocation.Type.KindId == RaidLocationKindId.Defensive)
						res.UserNote = AppModel.UserNotes[user.Id];
				}
				else
				{
					res.UserNote = AppModel.UserNotes[br.DefenderUserId];
				}
			}
			return res;
		}

		//HELPERS

		private static string GetLossesTroopsStringValue(Troops troops, bool isAttackerTroops = false, UserReadContext user = null, bool isSpy = false)
		{
			// Formats losses with surrounding spaces, such as " -37 " for 37 power; zero or
			// negative power gives " 0 " without a sign.
			var totalPower = GetTroopsPower(troops, isAttackerTroops, user, isSpy);
			return string.Format(totalPower <= 0 ? " 0 " : " -{0} ", totalPower);
		}

		/// <summary>
		/// Sums power over troop types as power per unit times count, then rounds. A null troops
		/// object gives 0.
		/// </summary>
		private static double GetTroopsPower(Troops troops, bool isAttackerTroops = false, UserReadContext user = null, bool isSpy = false)
		{
			if (troops == null)
				return 0;

			// Spy losses ignore the user and the side, using each type's level-1 intelligence
			// defence. Example: 10 units at 2.5 and 3 at 4 give 25 + 12 = 37.
			if (isSpy)
			{
				return troops.CountByType.Keys.Sum(id =>
							(double)StaticData.GetObjectType(id).TroopsInfo.GetLevelInfo(1).BattleParameters.Defense[TroopBonusTypeId.Intelligence].Defense *
							troops.CountByType[id]);
			}

			double totalPower;
			// With a user context, the user's defender power or attack power for each type is
			// used, chosen by isAttackerTroops.
			if (user != null)
			{
				totalPower = troops.CountByType.Keys.Sum(id =>
							(double)(!isAttackerTroops ? user.Troops.GetDefenderPower(StaticData.GetObjectType(id)) : user.Troops.GetAttackPower(StaticData.GetObjectType(id))) *
							troops.CountByType[id]);
			}
			else
			{
				// Without a user, level-1 base stats are used: average defence for defenders,
				// attack for the attacking side.
				totalPower = troops.CountByType.Keys.Sum(id =>
							(double)(!isAttackerTroops ? StaticData.GetObjectType(id).TroopsInfo.GetLevelInfo(1).BattleParameters.GetAverageDefence() : StaticData.GetObjectType(id).TroopsInfo.GetLevelInfo(1).BattleParameters.Attack) *
							troops.CountByType[id]);
			}

			// Math.Round uses the default midpoint rounding to even, so 36.5 becomes 36.
			return System.Math.Round(totalPower);
		}

		/// <summary>
		/// Derives the viewer's role in the battle and dispatches to the builder for that role. It
		/// throws when the raid location the message refers to cannot be found.
		/// </summary>
		private static string GetBattleMessage(Message message)
		{
			if (message == null)
				throw new NullReferenceException("Message is null");

			var br = message.Body.BattleResult;
			if (br == null)
				throw new NullReferenceException("BattleResul must be not null");

			var br_attackerUserId = br.AttackerUserId;
			var br_defenderUserId = br.DefenderUserId;
			var br_sectorUserId = br.SectorUserId;
			var refUserId = message.Header.RefUserId;
			var br_attackerWon = br.AttackerWon;
			var br_attackerTroopsOrder = br.AttackerTroopsOrder;
			var sector_isRaidLocation = br.SectorTypeId == MapObjectTypeId.RaidLocation;

			// A report about another user shows the ally variants of the texts.
			var isUserReport = refUserId != null;
			var userId = refUserId ?? AppModel.UserId;
			var attacker = userId == br_attackerUserId;
			var isDefender = userId == br_defenderUserId;
			var isSectorUser = userId == br_sectorUserId;
			// The viewer attacked the sector's own owner, who is the defender; this is handled by
			// GetAttakerMessage.
			var isDefense = attacker && br_sectorUserId == br_defenderUserId;
			// The viewer attacked a sector whose defender is not its owner, that is, an occupant.
			var isAttack = attacker && !(br_sectorUserId == br_defenderUserId);
			// The defender and sector owner are distinguished so that defending one's own sector
			// and defending someone else's sector get different texts.
			var isDefenderSector = isDefender && isSectorUser;
			var isDefenderInTheSectorUser = isDefender && !isSectorUser;

			if (sector_isRaidLocation && !isUserReport)
			{
				RaidLocation location;
				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					// The matching rule is the same as in GetNotes, so both pick the same raid
					// location for a given message.
					location = user.Raids.Locations.FirstOrDefault(
							l => l.Id == (!attacker ? br_attackerUserId : br_defenderUserId));
				}

				if (location != null)
				{
					// Raid locations that are not of Defensive kind are worded as the user's own
					// attack; Defensive ones are worded as reinforcement.
					return location.Type.KindId != RaidLocationKindId.Defensive ? GetAttakerMessage(br_attackerWon, false, br_attackerTroopsOrder, message) : GetReinforcementMessage(br_attackerWon, br_attackerTroopsOrder, message);
				}
			}
			else
			{
				// The checks run in this order and the first match wins, so a viewer on the
				// attacking side never reaches the defender branches. A viewer with no role gets
				// the reinforcement text.
				if (isDefense)
					return GetAttakerMessage(br_attackerWon, isUserReport, br_attackerTroopsOrder, message);
				else if (isAttack)
					return GetAttakerOcupantMessage(br_attackerWon, isUserReport, br_attackerTroopsOrder, message);
				else if (isDefenderSector)
					return GetDefenderSectorMessage(br_attackerWon, isUserReport, br_attackerTroopsOrder, message);
				else if (isDefenderInTheSectorUser)
					return GetDefenderMessage(br_attackerWon, isUserReport, br_attackerTroopsOrder, message);
				else if (isSectorUser)
					return GetSectorUserMessage(br_attackerWon, isUserReport, br_attackerTroopsOrder, message);
				else
					return GetReinforcementMessage(br_attackerWon, br_attackerTroopsOrder, message);
			}

			// Only reached on the raid path when no matching raid location was found.
			throw new InvalidOperationException("Report message must be not empty");
		}

		/// <summary>
		/// Resolves a display name for an id. Raid battles use either the current user's sector
		/// name or the raid location's localized name with its level; otherwise the sign of the id
		/// picks location or user notes. "[empty]" is returned when nothing matches.
		/// </summary>
		private static string GetName(Message message, long id)
		{
			var br = message.Body.BattleResult;
			if (br != null && br.SectorTypeId == MapObjectTypeId.RaidLocation)
			{
				// In a raid, the current user's own id is shown as their sector name only when the
				// report is not about them as RefUserId and they are not the defender.
				if (AppModel.UserId == id && AppModel.UserId != br.RefUserId && br.DefenderUserId != id)
				{
					var user = AppModel.UserNotes[id];
					if (user != null)
						return user.SectorName;
				}
				else
				{
					RaidLocation location;
					using (var user = AppModel.ReadUserOrUseCurrent())
					{
						location = user.Raids.Locations.FirstOrDefault(l => l.Id == id);
					}
					if (location != null && location.Type != null)
						return Localizer.Instance.Localize("common-raidLocationNameLevel", location.Type.Name, location.Level);
				}
			}

			if (id < 0)
			{
				var location = AppModel.LocationNotes[-id];
				if (location != null)
					return location.Name;
			}
			else
			{
				var user = AppModel.UserNotes[id];
				if (user != null)
					return user.SectorName;
			}

			return "[empty]";
		}

		/// <summary>
		/// Prefers the technology id; otherwise it derives the technology from the drawing part's
		/// type.
		/// </summary>
		private static string GetTechName(Message message)
		{
			if (message.Body.TechnologyId != null)
				return StaticData.GetObjectType(message.Body.TechnologyId.Value).Name;
			if (message.Body.DrawingPart != null)
				return StaticData.GetTechnologyForDrawing(message.Body.DrawingPart.TypeId).Name;
			return "[technology]";
		}

		private static string GetTechPartName(Message message)
		{
			if (message.Body.DrawingPart != null)
				return Localizer.Instance.Localize("tools-adviserReports-drawingPart_part", message.Body.DrawingPart.Part + 1);
			return "[technologyPart]";
		}

		/// <summary>
		/// Picks which user a non-battle message names and returns that user's sector name, or
		/// "[friend]" when no note exists.
		/// </summary>
		private static string GetUserName(Message message)
		{
			var userId = message.Body.ChangedUserId;
			// ChangedUserId is used only for alliance member rank change, add and delete messages;
			// other types derive the user from the sender and receiver.
			if (userId == null || (message.Body.TypeId != MessageTypeId.AllianceMemberRankChanged
				&& message.Body.TypeId != MessageTypeId.AllianceMemberAdded
				&& message.Body.TypeId != MessageTypeId.AllianceMemberDeleted))
			{
				if (message.Body.TypeId == MessageTypeId.TroopsSentBack && message.Body.UserIdFrom != null && message.Body.UserIdFrom < 0)
					userId = message.Body.UserIdTo;
				else
				{
					// The other party from the current user's view: the receiver when the current
					// user sent the message, otherwise the sender.
					if (message.Body.UserIdFrom == AppModel.UserId)
						userId = message.Body.UserIdTo;
					else
						userId = message.Body.UserIdFrom;
				}
			}

			// Throws when no id could be derived, for example when the sender is the current user
			// and the receiver id is null.
			if (userId == null)
				throw new InvalidOperationException("Unknown user id");

			var user = AppModel.UserNotes[userId.Value];
			return user == null ? "[friend]" : user.SectorName;
		}

		private static string GetAllianceName(Message message)
		{
			if (message.Body.AllianceId != null)
			{
				var alliance = AppModel.AllianceNotes[message.Body.AllianceId.Value];
				if (alliance != null)
					return alliance.Name;
			}

			return "[alliance]";
		}

		/// <summary>
		/// Rank ids of zero or less are shown as a placeholder.
		/// </summary>
		private static string GetAllianceRank(Message message)
		{
			if (message.Body.AllianceRankId != null && message.Body.AllianceRankId > 0)
			{
				return Localizer.Instance.Localize(GetRankNameKey(message.Body.AllianceRankId.Value));
			}
			return "[alliance_rank]";
		}

		/// <summary>
		/// Maps a rank to its localization key; ranks not listed give an empty key.
		/// </summary>
		private static string GetRankNameKey(AllianceMemberRankId rank)
		{
			var nameKey = string.Empty;
			switch (rank)
			{
				case AllianceMemberRankId.Leader:
					nameKey = "tools-allianceMemberRankManager-leader";
					break;
				case AllianceMemberRankId.Deputy:
					nameKey = "tools-allianceMemberRankManager-deputy";
					break;
				case AllianceMemberRankId.Procurator:
					nameKey = "tools-allianceMemberRankManager-procurator";
					break;
				case AllianceMemberRankId.Elite:
					nameKey = "tools-allianceMemberRankManager-elite";
					break;
				case AllianceMemberRankId.Diplomat:
					nameKey = "tools-allianceMemberRankManager-diplomat";
					break;
				case AllianceMemberRankId.Intelligence:
					nameKey = "tools-allianceMemberRankManager-intelligence";
					break;
				case AllianceMemberRankId.Attacker:
					nameKey = "tools-allianceMemberRankManager-attacker";
					break;
				case AllianceMemberRankId.Defender:
					nameKey = "tools-allianceMemberRankManager-defender";
					break;
				case AllianceMemberRankId.Staff:
					nameKey = "tools-allianceMemberRankManager-staff";
					break;
				case AllianceMemberRankId.Recruit:
					nameKey = "tools-allianceMemberRankManager-recruit";
					break;
				case AllianceMemberRankId.Trainee:
					nameKey = "tools-allianceMemberRankManager-trainee";
					break;
			}
			return nameKey;
		}

		/// <summary>
		/// Names the user a report is about via RefUserId, with a placeholder when absent.
		/// </summary>
		private static string GetAllyName(Message message)
		{
			if (message.Header.RefUserId != null)
			{
				var user = AppModel.UserNotes[message.Header.RefUserId.Value];
				if (user != null)
					return user.SectorName;
			}
			return "[ally]";
		}

		/// <summary>
		/// Returns a trimmed user-sector phrase only for user sectors with a positive owner id;
		/// elsewhere an empty string, which is why GetReportText collapses double spaces.
		/// </summary>
		private static string GetSectorPrefix(Message message)
		{
			var br = message.Body.BattleResult;
			if (br != null && br.SectorTypeId == MapObjectTypeId.UserOrLocation && br.SectorUserId > 0)
			{
				return Localizer.Instance.Localize("tools-adviserReports-user_sector", string.Empty).Trim();
			}
			return string.Empty;
		}

		/// <summary>
		/// Negative ids and raid battles where the current user is not the attacking side are shown
		/// with the common-morgana text.
		/// </summary>
		private static string GetAttackerName(Message message)
		{
			var br = message.Body.BattleResult;
			if (br.AttackerUserId < 0 ||
				(br.SectorTypeId == MapObjectTypeId.RaidLocation && br.AttackerUserId != AppModel.UserId))
			{
				return Localizer.Instance.Localize("common-morgana");
			}
			var attackerNote = AppModel.UserNotes[br.AttackerUserId];
			return attackerNote == null ? "[attacker]" : attackerNote.SectorName;
		}

		/// <summary>
		/// Mirrors GetAttackerName for the defender, with the raid rule applied when the current
		/// user defends but is not the report's RefUserId.
		/// </summary>
		private static string GetDefenderName(Message message)
		{
			var br = message.Body.BattleResult;
			if (br.DefenderUserId < 0 || (
				br.SectorTypeId == MapObjectTypeId.RaidLocation && AppModel.UserId == br.DefenderUserId && AppModel.UserId != br.RefUserId))
			{
				return Localizer.Instance.Localize("common-morgana");
			}
			var defenderNote = AppModel.UserNotes[br.DefenderUserId];
			return defenderNote == null ? "[defender]" : defenderNote.SectorName;
		}

		private static string GetSectorOwnerName(Message message)
		{
			return GetName(message, message.Body.BattleResult.SectorUserId);
		}

		/// <summary>
		/// Names the defender only when the defender is not the sector owner and has a note;
		/// otherwise returns a placeholder.
		/// </summary>
		private static string GetSectorOccupier(Message message)
		{
			if (message.Body.BattleResult.DefenderUserId != message.Body.BattleResult.SectorUserId)
			{
				var occupierNote = AppModel.UserNotes[message.Body.BattleResult.DefenderUserId];
				if (occupierNote != null)
					return occupierNote.SectorName;
			}
			return "[sectorOccupier]";
		}

		/// <summary>
		/// Returns either a bare name or a user-sector phrase wrapping a name, depending on who
		/// owns the sector.
		/// </summary>
		private static string GetSectorOwnerOrSectorName(Message message)
		{
			var br = message.Body.BattleResult;
			// When the sector belongs to one of the two fighters and the id is non-negative, the
			// owner's sector name is wrapped in the user-sector phrase.
			if (br.SectorUserId == br.AttackerUserId || br.SectorUserId == br.DefenderUserId)
			{
				if (br.SectorUserId >= 0)
				{
					var ownerNote = AppModel.UserNotes[message.Body.BattleResult.SectorUserId];
					if (ownerNote != null)
						return Localizer.Instance.Localize("tools-adviserReports-user_sector", ownerNote.SectorName);
					return "[sectorOwnerOrSectorName]";
				}
			}

			// Raid sectors held by their defender and locations (negative ids) are named without
			// the user-sector wrapping.
			if ((br.SectorTypeId == MapObjectTypeId.RaidLocation && br.SectorUserId == br.DefenderUserId) || br.SectorUserId < 0)
				return GetName(message, br.SectorUserId);

			return Localizer.Instance.Localize("tools-adviserReports-user_sector", GetName(message, br.SectorUserId));
		}

		private static string GetAllianceAchievementName(Message message)
		{
			if (message.Body.AllianceAchievementTypeId != null)
			{
				var aa = StaticData.Current.AllianceData.GetAchievementType(
					message.Body.AllianceAchievementTypeId.Value);
				if (aa != null)
					return aa.TextName;
			}

			return "[allianceAchievement]";
		}

		/// <summary>
		/// Converts the level field with ToString; any value, including zero, is shown as is.
		/// </summary>
		private static string GetAllianceAchievementLevel(Message message)
		{
			return message.Body.AllianceAchievementLevel.ToString();
		}

		/// <summary>
		/// Positive results get the victory title; every other result type gets the defeat title.
		/// </summary>
		public static string GetBattleResultTypeTitle(MilitaryReportItemContext.Result resultType)
		{
			var key = resultType == MilitaryReportItemContext.Result.Positive
				? "forms-battleResultForm-victoryTitle"
				: "forms-battleResultForm-defeatTitle";
			return Localizer.Instance.Localize(key);
		}

		/// <summary>
		/// Builds the text for attacking the sector owner. Only Occupation, Robbery and
		/// Intelligence orders have keys; any other order leaves the key empty and throws.
		/// </summary>
		private static string GetAttakerMessage(bool attackerWon, bool isAlly, TroopsOrderId order,
			Message message)
		{
			string key = null;
			switch (order)
			{
				case TroopsOrderId.Occupation:
					if (isAlly)
						key = !attackerWon ? "tools-adviserReports-allyAttackerLostOccupation" : "tools-adviserReports-allyAttackerWonOccupation";
					else
						key = !attackerWon ? "tools-adviserReports-attackerLostOccupation" : "tools-adviserReports-attackerWonOccupation";
					break;
				case TroopsOrderId.Robbery:
					if (isAlly)
						key = !attackerWon ? "tools-adviserReports-allyAttackerLostRobbery" : "tools-adviserReports-allyAttackerWonRobbery";
					else
						key = !attackerWon ? "tools-adviserReports-attackerLostRobbery" : "tools-adviserReports-attackerWonRobbery";
					break;
				case TroopsOrderId.Intelligence:
					if (isAlly)
						key = !attackerWon ? "tools-adviserReports-allyAttackerLostIntelligence" : "tools-adviserReports-allyAttackerWonIntelligence";
					else
						key = !attackerWon ? "tools-adviserReports-attackerLostIntelligence" : "tools-adviserReports-attackerWonIntelligence";
					break;
			}

			if (string.IsNullOrEmpty(key))
				throw new NullReferenceException("Empty localization key string");

			// Ally texts add the attacking user's name in front of the sector prefix and owner
			// name.
			return !isAlly ? Localizer.Instance.Localize(key,
				GetSectorPrefix(message), GetSectorOwnerName(message)) :
				Localizer.Instance.Localize(key, GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message));

		}

		/// <summary>
		/// Builds the text for attacking an occupied sector, naming the owner and the occupier.
		/// Unlike GetAttakerMessage it also covers Reinforcement orders, and unknown orders throw.
		/// </summary>
		private static string GetAttakerOcupantMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
		{
			switch (order)
			{
				case TroopsOrderId.Reinforcement:
					// The non-ally lost-reinforcement key receives no sector prefix, unlike the
					// won key.
					return isAlly ? Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-allyAttackerOccupiedLostReinforcement"
						: "tools-adviserReports-allyAttackerOccupiedWonReinforcement",
						GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetSectorOccupier(message))
						: !attackerWon
						? Localizer.Instance.Localize("tools-adviserReports-attackerOccupiedLostReinforcement",
						GetSectorOwnerName(message), GetSectorOccupier(message))
						: Localizer.Instance.Localize("tools-adviserReports-attackerOccupiedWonReinforcement",
						GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message));

				case TroopsOrderId.Occupation:
					return isAlly ? Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-allyAttackerOccupiedLostOccupation"
						: "tools-adviserReports-allyAttackerOccupiedWonOccupation",
						GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetSectorOccupier(message))
						:
						Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-attackerOccupiedLostOccupation"
						: "tools-adviserReports-attackerOccupiedWonOccupation",
						GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message));
				case TroopsOrderId.Robbery:
					return isAlly ? Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-allyAttackerOccupiedLostRobbery"
						: "tools-adviserReports-allyAttackerOccupiedWonRobbery",
						GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetSectorOccupier(message))
						:
						Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-attackerOccupiedLostRobbery"
						: "tools-adviserReports-attackerOccupiedWonRobbery",
						GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message));
				case TroopsOrderId.Intelligence:
					return isAlly ? Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-allyAttackerOccupiedLostIntelligence"
						: "tools-adviserReports-allyAttackerOccupiedWonIntelligence",
						GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetSectorOccupier(message))
						:
						Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-attackerOccupiedLostIntelligence"
						: "tools-adviserReports-attackerOccupiedWonIntelligence",
						GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message));
				default:
					throw new InvalidOperationException("Unknown TroopsOrderId");
			}
		}

		/// <summary>
		/// Builds the text for defending a sector the viewer does not own. Ally variants add the
		/// defender's name as a third argument.
		/// </summary>
		private static string GetDefenderMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
		{
			switch (order)
			{
				case TroopsOrderId.Reinforcement:
					return isAlly ? Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-allyDefenderLostReinforcement"
						: "tools-adviserReports-allyDefenderWonReinforcement",
						GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetDefenderName(message))
						:
						Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-defenderLostReinforcement"
						: "tools-adviserReports-defenderWonReinforcement",
						GetAttackerName(message), GetSectorOwnerOrSectorName(message));
				case TroopsOrderId.Occupation:
					return isAlly ? Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-allyDefenderLostOccupation"
						: "tools-adviserReports-allyDefenderWonOccupation",
						GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetDefenderName(message))
						:
						Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-defenderLostOccupation"
						: "tools-adviserReports-defenderWonOccupation",
						GetAttackerName(message), GetSectorOwnerOrSectorName(message));
				case TroopsOrderId.Robbery:
					return isAlly ? Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-allyDefenderLostRobbery"
						: "tools-adviserReports-allyDefenderWonRobbery",
						GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetDefenderName(message))
						:
						Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-defenderLostRobbery"
						: "tools-adviserReports-defenderWonRobbery",
						GetAttackerName(message), GetSectorOwnerOrSectorName(message));
				case TroopsOrderId.Intelligence:
					return isAlly ? Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-allyDefenderLostIntelligence"
						: "tools-adviserReports-allyDefenderWonIntelligence",
						GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetDefenderName(message))
						:
						Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-defenderLostIntelligence"
						: "tools-adviserReports-defenderWonIntelligence",
						GetAttackerName(message), GetSectorOwnerOrSectorName(message));
				default:
					throw new InvalidOperationException("Unknown TroopsOrderId");
			}
		}

		/// <summary>
		/// Builds the text for defending one's own sector. There is no Reinforcement case, so that
		/// order throws here.
		/// </summary>
		private static string GetDefenderSectorMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
		{
			switch (order)
			{
				case TroopsOrderId.Occupation:
					return isAlly ? Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-allyDefenderSectorLostOccupation"
						: "tools-adviserReports-allyDefenderSectorWonOccupation",
						GetAttackerName(message), GetDefenderName(message))
						: Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-defenderSectorLostOccupation"
						: "tools-adviserReports-defenderSectorWonOccupation",
						GetAttackerName(message));
				case TroopsOrderId.Robbery:
					return isAlly ? Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-allyDefenderSectorLostRobbery"
						: "tools-adviserReports-allyDefenderSectorWonRobbery",
						GetAttackerName(message), GetDefenderName(message))
						: Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-defenderSectorLostRobbery"
						: "tools-adviserReports-defenderSectorWonRobbery",
						GetAttackerName(message));
				case TroopsOrderId.Intelligence:
					return isAlly ? Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-allyDefenderSectorLostIntelligence"
						: "tools-adviserReports-allyDefenderSectorWonIntelligence",
						GetAttackerName(message), GetDefenderName(message))
						: Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-defenderSectorLostIntelligence"
						: "tools-adviserReports-defenderSectorWonIntelligence",
						GetAttackerName(message));
				default:
					throw new InvalidOperationException("Unknown TroopsOrderId");

			}
		}

		/// <summary>
		/// Builds the text for a sector owner whose sector was defended by another user, naming
		/// both fighters.
		/// </summary>
		private static string GetSectorUserMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
		{
			switch (order)
			{
				case TroopsOrderId.Reinforcement:
					return isAlly ? Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-allySectorLostReinforcement"
						: "tools-adviserReports-allySectorWonReinforcement",
						GetAttackerName(message), GetSectorOwnerName(message), GetDefenderName(message))
						:
						Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-sectorLostReinforcement"
						: "tools-adviserReports-sectorWonReinforcement",
						GetAttackerName(message), GetDefenderName(message));
				case TroopsOrderId.Occupation:
					return isAlly ? Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-allySectorLostOccupation"
						: "tools-adviserReports-allySectorWonOccupation",
						GetAttackerName(message), GetSectorOwnerName(message), GetDefenderName(message))
						:
						Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-sectorLostOccupation"
						: "tools-adviserReports-sectorWonOccupation",
						GetAttackerName(message), GetDefenderName(message));
				case TroopsOrderId.Robbery:
					return isAlly ? Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-allySectorLostRobbery"
						: "tools-adviserReports-allySectorWonRobbery",
						GetAttackerName(message), GetSectorOwnerName(message), GetDefenderName(message))
						:
						Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-sectorLostRobbery"
						: "tools-adviserReports-sectorWonRobbery",
						GetAttackerName(message), GetDefenderName(message));
				case TroopsOrderId.Intelligence:
					return isAlly ? Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-allySectorLostIntelligence"
						: "tools-adviserReports-allySectorWonIntelligence",
						GetAttackerName(message), GetSectorOwnerName(message), GetDefenderName(message))
						: Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-sectorLostIntelligence"
						: "tools-adviserReports-sectorWonIntelligence",
						GetAttackerName(message), GetDefenderName(message));
				default:
					throw new InvalidOperationException("Unknown TroopsOrderId");
			}
		}

		/// <summary>
		/// Builds the text for a supporter or uninvolved viewer. Reinforcement orders are not
		/// handled and throw.
		/// </summary>
		private static string GetReinforcementMessage(bool attackerWon, TroopsOrderId order, Message message)
		{
			switch (order)
			{
				case TroopsOrderId.Occupation:
					return Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-reinforcementLostOccupation"
						: "tools-adviserReports-reinforcementWonOccupation",
						GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message));
				case TroopsOrderId.Robbery:
					return Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-reinforcementLostRobbery"
						: "tools-adviserReports-reinforcementWonRobbery",
						GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message));
				case TroopsOrderId.Intelligence:
					return Localizer.Instance.Localize(!attackerWon
						? "tools-adviserReports-reinforcementLostIntelligence"
						: "tools-adviserReports-reinforcementWonIntelligence",
						GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message));
				default:
					throw new InvalidOperationException("Unknown TroopsOrderId");
			}
		}

		/// <summary>
		/// Cached result of GetMilitaryDetails: the battle state and the two formatted power
		/// strings.
		/// </summary>
		public class MilitaryDetails
		{
			public MilitaryReportItemContext.States State;
			public string LeftValue;
			public string RightValue;
		}
	}
}
