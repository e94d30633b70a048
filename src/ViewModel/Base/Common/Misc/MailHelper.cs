using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Messages;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using UnityEngine;

namespace Assets.ViewModel.Base.Common.Misc
{
	/// <summary>
	/// Helper for filters in mailform.
	/// </summary>
	public static class MailHelper
	{

		/// <summary>
		/// Types of military reports.
		/// </summary>
		public enum MilitaryReportsTypes
		{
			/// <summary>
			/// All reports.
			/// </summary>
			All,

			/// <summary>
			/// Reports of attack(robbery).
			/// </summary>
			Robbery,

			/// <summary>
			/// Reports of intelligence.
			/// </summary>
			Intelligence,

			/// <summary>
			/// Reports about battles of user created by commands of his friends.
			/// </summary>
			Reinforcement,

			/// <summary>
			/// Reports of attack in user sector.
			/// </summary>
			InSector,

			/// <summary>
			/// Reports of attack in mine locations.
			/// </summary>
			InLocation,

			/// <summary>
			/// Reports of attack in raid locations.
			/// </summary>
			InRaidLocation,

			/// <summary>
			/// Reports of attack in emmiter.
			/// </summary>
			InEmmiter
		}

		/// <summary>
		/// Types of scientific reports.
		/// </summary>
		public enum ScientificReportsTypes
		{
			/// <summary>
			/// All reports.
			/// </summary>
			All,

			/// <summary>
			/// Reports about where user found drawings.
			/// </summary>
			Drawings,

			/// <summary>
			/// Reports about found technologies.
			/// </summary>
			Technologies,

			/// <summary>
			/// Reports about found raid locations.
			/// </summary>
			RaidLocations,

			/// <summary>
			/// Reports about found teleports.
			/// </summary>
			Teleports,
		}

		/// <summary>
		/// Types of social reports.
		/// </summary>
		public enum SocialReportsTypes
		{
			/// <summary>
			/// All reports.
			/// </summary>
			All,

			/// <summary>
			/// Caravans status.
			/// </summary>
			Carvans,

			/// <summary>
			/// Alliance status.
			/// </summary>
			Alliance,
		}

		/// <summary>
		/// Types of military filters
		/// </summary>
		public static readonly string[] MilitaryFilters = new[] 
		{
			"forms-mailForm-militaryFilter-all",
			"forms-mailForm-militaryFilter-robbery",
			"forms-mailForm-militaryFilter-intelligence",
			"forms-mailForm-militaryFilter-reinforcement",
			"forms-mailForm-militaryFilter-inSector",
			"forms-mailForm-militaryFilter-inLocation",
			"forms-mailForm-militaryFilter-inRaidLocation",
			"forms-mailForm-militaryFilter-inEmmiter"
		};

		/// <summary>
		/// Types of scientific filters
		/// </summary>
		public static readonly string[] ScientificFilters = new[] 
		{
			"forms-mailForm-militaryFilter-all",
			"forms-mailForm-scientificFilter-drawings",
			"forms-mailForm-scientificFilter-technologies",
			"forms-mailForm-scientificFilter-raidLocations",
			"forms-mailForm-scientificFilter-teleports"
		};

		/// <summary>
		/// Types of social filters
		/// </summary>
		public static readonly string[] SocialFilters = new[] 
		{
			"forms-mailForm-militaryFilter-all",
			"forms-mailForm-socialFilter-caravan",
			"forms-mailForm-socialFilter-alliance"
		};

		#region Retrive data by types

		/// <summary>
		/// Gets the scientific messages list.
		/// </summary>
		/// <returns>The scientific messages list.</returns>
		/// <param name="user">User.</param>
		/// <param name="type">Type.</param>
		/// <param name="dayFormat">Day format.</param>
		public static IEnumerable<BaseReportContext.Parameters> GetScientificMessagesList(UserReadContext user, ScientificReportsTypes type, string dayFormat = null)
		{
			// Reports are ordered newest first by body time before any filter runs, so every
			// returned list keeps that order. The sequences are lazy and are evaluated each time
			// they are enumerated.
			var messages = user.Messages.Repository.GetReports(AdviserTypeId.Scientific).OrderByDescending(m => m.Body.Time);

			switch (type)
			{
				case ScientificReportsTypes.All:
					return messages.Select(r => new BaseReportContext.Parameters()
					{
						Message = r,
						DayFormat = dayFormat
					});

				case ScientificReportsTypes.Drawings:
					// Drawings, technologies and raid locations are told apart by which body field
					// is set. A report with more than one of these fields set appears under each
					// matching filter.
					return messages.Where(r => r.Body != null && r.Body.DrawingPart != null).Select(r => new BaseReportContext.Parameters()
					{
						Message = r,
						DayFormat = dayFormat
					});

				case ScientificReportsTypes.Technologies:
					return messages.Where(r => r.Body != null && r.Body.TechnologyId != null).Select(r => new BaseReportContext.Parameters()
					{
						Message = r,
						DayFormat = dayFormat
					});

				case ScientificReportsTypes.RaidLocations:
					return messages.Where(r => r.Body != null && r.Body.RaidLocationId != null).Select(r => new BaseReportContext.Parameters()
					{
						Message = r,
						DayFormat = dayFormat
					});

				case ScientificReportsTypes.Teleports:
					// Teleport reports are selected by message type: failed, succeeded, target
					// moved, or target inactive.
					return messages.Where(r => r.Body.TypeId == MessageTypeId.TeleportationFailed || r.Body.TypeId == MessageTypeId.TeleportationSucceeded || r.Body.TypeId == MessageTypeId.TeleportationTargetHasMoved || r.Body.TypeId == MessageTypeId.TeleportationTargetIsInactive).Select(r => new BaseReportContext.Parameters()
					{
						Message = r,
						DayFormat = dayFormat
					});

				// An unknown filter value behaves like All.
				default:
					return messages.Select(r => new BaseReportContext.Parameters()
					{
						Message = r,
						DayFormat = dayFormat
					});
			}
		}

		/// <summary>
		/// Gets the social reports.
		/// </summary>
		/// <returns>The social reports.</returns>
		/// <param name="user">User.</param>
		/// <param name="type">Type.</param>
		/// <param name="dayFormat">Day format.</param>
		public static IEnumerable<BaseReportContext.Parameters> GetSocialReports(UserReadContext user, SocialReportsTypes type, string dayFormat = null)
		{
			// Social reports come from two advisers. Caravans uses the trade adviser and Alliance
			// uses the diplomatic adviser.
			switch (type)
			{
				case SocialReportsTypes.Carvans:
					var trademessages = user.Messages.Repository.GetReports(AdviserTypeId.Trade).OrderByDescending(m => m.Body.Time);
					return trademessages.Select(r => new BaseReportContext.Parameters()
					{
						Message = r,
						DayFormat = dayFormat
					});

				case SocialReportsTypes.Alliance:
					var allianceMessages = user.Messages.Repository.GetReports(AdviserTypeId.Diplomatic).OrderByDescending(m => m.Body.Time);
					return allianceMessages.Select(r => new BaseReportContext.Parameters()
					{
						Message = r,
						DayFormat = dayFormat
					});

				default:
					// All, and any unknown value, merges diplomatic and trade reports into one
					// list sorted newest first.
					var reports = user.Messages.Repository.GetReports(AdviserTypeId.Diplomatic, AdviserTypeId.Trade).OrderByDescending(m => m.Body.Time);
					return reports.Select(r => new BaseReportContext.Parameters()
					{
						Message = r,
						DayFormat = dayFormat
					});
			}
	
		}

		/// <summary>
		/// Gets the military reports.
		/// </summary>
		/// <returns>The military reports.</returns>
		/// <param name="user">User.</param>
		/// <param name="type">Type.</param>
		/// <param name="dayFormat">Day format.</param>
		public static IEnumerable<BaseReportContext.Parameters> GetMilitaryReports(UserReadContext user, MilitaryReportsTypes type, string dayFormat = null)
		{
			// Military filters depend on the battle result's location and kind checks. A report
			// matching several of them appears under each.
			var messages = user.Messages.Repository.GetReports(AdviserTypeId.Military).OrderByDescending(m => m.Body.Time);

			switch (type)
			{
				case MilitaryReportsTypes.All:
					return messages.Select(r => new BaseReportContext.Parameters()
					{
						Message = r,
						DayFormat = dayFormat
					});

				case MilitaryReportsTypes.Robbery:
					return messages.Where(r => r.Body.BattleResult.IsRobbery()).Select(r => new BaseReportContext.Parameters()
					{
						Message = r,
						DayFormat = dayFormat
					});

				case MilitaryReportsTypes.Intelligence:
					return messages.Where(r => r.Body.BattleResult.IsIntelligence()).Select(r => new BaseReportContext.Parameters()
					{
						Message = r,
						DayFormat = dayFormat
					});

				case MilitaryReportsTypes.Reinforcement:
					// Only this filter fills Index. The index is the position within the filtered,
					// time-sorted sequence, so it restarts at 0 for the reinforcement list and
					// does not reflect position among all military reports.
					return messages.Where(r => r.Body.TypeId == MessageTypeId.TroopsSentBack || r.Body.TypeId == MessageTypeId.ReinforcmentArrived).Select((r, index) => new BaseReportContext.Parameters()
					{
						Index = index,
						Message = r,
						DayFormat = dayFormat
					});

				case MilitaryReportsTypes.InSector:
					return messages.Where(r => r.Body.BattleResult.IsUserSector()).Select(r => new BaseReportContext.Parameters()
					{
						Message = r,
						DayFormat = dayFormat
					});

				case MilitaryReportsTypes.InLocation:
					return messages.Where(r => r.Body.BattleResult.IsMineLocation()).Select(r => new BaseReportContext.Parameters()
					{
						Message = r,
						DayFormat = dayFormat
					});

				case MilitaryReportsTypes.InRaidLocation:
					return messages.Where(r => r.Body.BattleResult.IsRaidLocation()).Select(r => new BaseReportContext.Parameters()
					{
						Message = r,
						DayFormat = dayFormat
					});

				case MilitaryReportsTypes.InEmmiter:
					return messages.Where(r => r.Body.BattleResult.IsTowerLocation()).Select(r => new BaseReportContext.Parameters()
					{
						Message = r,
						DayFormat = dayFormat
					});

				// An unknown filter value returns every military report, the same as All.
				default:
					return messages.Select(r => new BaseReportContext.Parameters()
					{
						Message = r,
						DayFormat = dayFormat
					});
			}		
		}

		/// <summary>
		/// Check reports user about reinforcment.
		/// </summary>
		/// <returns><c>true</c>, if such a reinforcement report exists, <c>false</c> otherwise.</returns>
		/// <param name="user">User.</param>
		public static bool ContainsReinforcementReport(UserReadContext user)
		{
			// This matches only reinforcement arrivals whose sender id is exactly 0. Reports with
			// another sender id, or with none, do not count.
			return user.Messages.Repository.Messages.FirstOrDefault(m => m.Body.TypeId == MessageTypeId.ReinforcmentArrived && m.Body.UserIdFrom == 0 && m.Body.UserIdFrom != null) != null;
		}

		/// <summary>
		/// Containses the first scroll report.
		/// </summary>
		/// <returns><c>true</c>, if first scroll report was containsed, <c>false</c> otherwise.</returns>
		/// <param name="user">User.</param>
		public static bool ContainsFirstScrollReport(UserReadContext user)
		{
			// This matches only drawing arrivals whose drawing part has this specific type id.
			// Drawing arrivals of other types are ignored.
			return user.Messages.Repository.Messages.FirstOrDefault(m => m.Body.TypeId == MessageTypeId.DrawingPartArrived && m.Body.DrawingPart.TypeId == 1176) != null;
		}

		/// <summary>
		/// Containses the first battle report.
		/// </summary>
		/// <returns><c>true</c>, if first battle report was containsed, <c>false</c> otherwise.</returns>
		/// <param name="user">User.</param>
		public static bool ContainsFirstBattleReport(UserReadContext user)
		{
			// This matches a battle report whose attacker id equals the current user's id negated.
			// For example, user 42 matches attacker id -42.
			return user.Messages.Repository.Messages.FirstOrDefault(m => m.Body.TypeId == MessageTypeId.BattleResult && m.Body.BattleResult.AttackerUserId == -1L * AppModel.UserId) != null;
		}

		#endregion

		/// <summary>
		/// Gets the message text.
		/// </summary>
		/// <returns>The message text.</returns>
		/// <param name="message">Message.</param>
		public static string GetMessageText(Message message)
		{
			// A missing message or body gives an empty string, so callers can assign the result
			// without null checks.
			if (message == null || message.Body == null)
			{
				return string.Empty;
			}
			
			// Order matters here. Any message carrying tournament info is rendered as a tournament
			// report before its type id, ban reason or plain text is looked at.
			if (message.Body.TournamentInfo != null)
			{
				return GetTournamentMessageText(message);
			}
			
			if (message.Body.TypeId == MessageTypeId.AllianceAcceptedHelpMessage)
			{
				return GetAllianceAcceptedHelpMessageText(message);
			}

			// A non-empty ban reason takes precedence over the body text.
			if (!string.IsNullOrEmpty(message.Body.BanReason))
			{
				return message.Body.BanReason;
			}

			// A null body text yields an empty string, never null.
			return message.Body.Text ?? string.Empty;
		}

		#region Tournament Report Text

		/// <summary>
		/// Gets the tournament message text.
		/// </summary>
		/// <returns>The tournament message text.</returns>
		/// <param name="message">Message.</param>
		static string GetTournamentMessageText(Message message)
		{
			if (message == null || message.Body == null || message.Body.TournamentInfo == null)
			{
				return string.Empty;
			}

			var patternKey = string.Empty;
			var tournamentInfo = message.Body.TournamentInfo;

			long userPointsCollected;

			// Either alliance bonus flag switches the report to the alliance keys and alliance
			// point totals. Otherwise the user's own sub-type and summed points are used.
			if (tournamentInfo.HasAlliancePointsBonus || tournamentInfo.HasAllianceRatingBonus)
			{
				switch (tournamentInfo.AllianceMessageSubType)
				{
					case TournamentAllianceMessageSubType.MaxAward:
						patternKey = "tools-adviserReports-tournament-alliance-totalSuccess";
						break;
					case TournamentAllianceMessageSubType.NotMaxAward:
						patternKey = "tools-adviserReports-tournament-alliance-partialSuccess";
						break;
					case TournamentAllianceMessageSubType.WithoutAward:
						patternKey = "tools-adviserReports-tournament-alliance-noReward";
						break;
				}

				var tournamentStartDate = tournamentInfo.TournamentStartDate;
				var tournamentEndDate = tournamentInfo.TournamentEndDate;
				// The midpoint is the start plus half the span. For a tournament running from
				// 10:00 on one day to 10:00 two days later (48 hours), the midpoint is 10:00 on
				// the middle day (start plus 24 hours).
				var tournamentMiddle = tournamentStartDate.AddMilliseconds((tournamentEndDate - tournamentStartDate).TotalMilliseconds / 2);

				// When the expected trial finish falls after the midpoint, this key replaces
				// whichever award key the switch above chose, so it takes priority over MaxAward,
				// NotMaxAward and WithoutAward.
				if (tournamentInfo.TrialFinishExpectedDate != null && tournamentInfo.TrialFinishExpectedDate != null && tournamentInfo.TrialFinishExpectedDate.Value > tournamentMiddle)
				{
					patternKey = "tools-adviserReports-tournament-alliance-joinedAllianceAfterTournamentsMiddle";
				}

				// The alliance branch casts the gathered alliance user points to long. The user
				// branch sums them through TournamentHelper, so both branches feed the same {1}
				// argument as a long.
				userPointsCollected = (long)tournamentInfo.AllianceUserPointsGathered;
			}
			else
			{
				switch (tournamentInfo.UserMessageSubType)
				{
					case TournamentUserMessageSubType.MaxAward:
						patternKey = "tools-adviserReports-tournament-totalSuccess";
						break;
					case TournamentUserMessageSubType.NotMaxAward:
						patternKey = "tools-adviserReports-tournament-partialSuccess";
						break;
					case TournamentUserMessageSubType.WithoutAward:
						patternKey = "tools-adviserReports-tournament-noReward";
						break;
				}

				userPointsCollected = TournamentHelper.GetTotalCollectedUserPoints(tournamentInfo.UserPointsGathered);
			}

			var localizedPattern = !string.IsNullOrEmpty(patternKey) ? Localizer.Instance.Localize(patternKey) : null;

			// Localized patterns receive {0} as the tournament name, {1} as the user's collected
			// points and {2} as the alliance points. An unmatched sub-type leaves the key empty,
			// and a key that localizes to nothing also yields an empty string rather than a format
			// call.
			return string.IsNullOrEmpty(localizedPattern) ? string.Empty : string.Format(localizedPattern, tournamentInfo.Name, userPointsCollected, tournamentInfo.AlliancePointsGathered);
		}

		#endregion

		#region Alliance

		/// <summary>
		/// Gets the alliance acceptedHelpMessage text.
		/// </summary>
		/// <returns>The alliance acceptedHelpMessage text.</returns>
		/// <param name="message">Message.</param>
		static string GetAllianceAcceptedHelpMessageText(Message message)
		{
			// The stored body text acts as a format pattern with {0} as the alliance name and {1}
			// as the owner's sector name. Without text or an alliance id there is nothing to
			// format.
			if (message.Body.Text == null || message.Body.AllianceId == null)
			{
				return string.Empty;
			}

			// The alliance and its owner are looked up in the app-wide note caches. If either
			// lookup gives null, the text is empty instead of partly formatted.
			var alliance = AppModel.AllianceNotes[message.Body.AllianceId.Value];
			if (alliance == null)
			{
				return string.Empty;
			}

			var capital = AppModel.UserNotes[alliance.OwnerUserId];
			if (capital == null)
			{
				return string.Empty;
			}

			return string.Format(message.Body.Text, alliance.Name, capital.SectorName);
		}

		#endregion

	}
}
