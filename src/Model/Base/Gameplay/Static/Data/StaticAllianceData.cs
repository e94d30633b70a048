/*
 * Static alliance settings read from JSON under short keys. They cover creation prices, size and
 * request limits, minimum member and owner levels, mobilizer rules and daily message limits. They
 * also hold extensions, achievement types, tower update caps, the trial period, the renaming
 * price, rank permissions and mission step tables.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Common;

namespace Assets.Model.Base.Gameplay.Static.Data
{
	public class StaticAllianceData
	{
		[Json.Json("p")] public long AllianceCreationGoldMoneyPrice;
		[Json.Json("a")] public long AllianceCreationAdvancedLogoPrice;
		[Json.Json("c")] public int DefaultAllianceSize;
		[Json.Json("m")] public int MaximumUserPendingRequestsNumber;
		[Json.Json("i")] public int MaximumInvitationsNumber;
		[Json.Json("q")] public int MaximumRequestsNumber;
		[Json.Json("g")] public int GlobalStatusesLimit;
		[Json.Json("l")] public int MinimumMemberLevel;
		[Json.Json("x")] public int MinimumOwnerLevel;
		[Json.Json("y")] public int DiplomacyInfoItemsLimit;
		[Json.Json("mc")] public int MobilizersNeededForUpgrade;
		[Json.Json("mm")] public int MaxMemebersAddedByMobilizers;
		[Json.Json("ml")] public int FirstMobilzerUserLevel;
		[Json.Json("mlp")] public int MobilizerLevelPeriod;
		[Json.Json("mco")] public int MobilizerCount;
		[Json.Json("ll")] public int LeaderMessagesDailyLimit;
		[Json.Json("dl")] public int DeputyMessagesDailyLimit;
		[Json.Json("e")] public AllianceExtension[] AllianceExtensions;
		[Json.Json("t")] public AllianceAchievementType[] AchievementTypes;
		[Json.Json("da")] public int[] DisabledAchievementTypes;
		[Json.Json("ub")] public int MaximumTowerUpdatesBelow50Level;
		[Json.Json("ua")] public int MaximumTowerUpdatesAbove50Level;
		[Json.Json("d")] public int TrialPeriodHours;
		[Json.Json("r")] public Resources RenamingPrice;
		[Json.Json("rp")] public Dictionary<int, int> PermissionByRank;
		/// <summary>
		/// Maps a stats type id to its list of step values.
		/// </summary>
		[Json.Json("sbt")] public Dictionary<int, List<double>> MissionStepsByStatsType;
		[Json.Json("bbs")] public List<int> MissionItemIdByStep;

		/// <summary>
		/// SingleOrDefault gives null when no type has the id and throws InvalidOperationException
		/// when more than one does.
		/// </summary>
		public AllianceAchievementType GetAchievementType(AllianceAchievementTypeId typeId) {
			return AchievementTypes.SingleOrDefault(at => at.TypeId == typeId);
		}
	}
}
