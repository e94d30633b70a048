/*
 * Gives read access to one user's statistics and derives values from them: the current counter for
 * a stat type, sign-in checks, free-gift checks and alliance achievement bonus totals. The
 * protected constructor takes the game, common and stats data objects from the user once and keeps
 * them in read-only fields that every member reads from later. GetValue is the single lookup from
 * a StatsTypeId to a counter. ProcessSocialAchievements uses it to turn each level of the static
 * stats quest types into a 0–100 progress value, which it then reports to Google Play and Game
 * Center.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Gameplay.Misc.FreeGifts;

namespace Assets.Model.Base.Gameplay.Stats
{    
    /// <summary>
    /// Abstract with a protected constructor, so it is only ever created through a subclass that
    /// supplies the User.
    /// </summary>
    public abstract class StatsWrapperReadOnly
    {
        /// <summary>
        /// These are public fields, not properties, so any caller can replace the instance. None of
        /// them is raised in this class.
        /// </summary>
        public UserEvent OnFreeGiftsChanged = new UserEvent("StatsWrapper.OnFreeGiftsChanged");
        public UserEvent OnFreeGiftRecipientsChanged = new UserEvent("StatsWrapper.OnFreeGiftRecipientsChanged");
        public UserEvent OnAchievementsChanged = new UserEvent("StatsWrapper.OnAchievementsChanged");

        /// <summary>
        /// This is the daily cap that GetAvailableGiftsQuantity subtracts the accepted count from.
        /// </summary>
        public const int MaxGiftsPerDayToAccept = 10;

        protected readonly UserGameData GameData;
        protected readonly UserCommonData CommonData;
        protected readonly UserStatsData StatsData;

        /// <summary>
        /// All three fields are read through user.GameData, so a null user or null GameData throws
        /// NullReferenceException here.
        /// </summary>
        protected StatsWrapperReadOnly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
            CommonData = user.GameData.CommonData.MustBeUpdatable();
            StatsData = user.GameData.StatsData.MustBeUpdatable();
        }

        /// <summary>
        /// This is the window IsBonusGiftRequest uses: a request counts only if it is at most 3
        /// hours older than GameData.NormalizationTime.
        /// </summary>
        public static readonly TimeSpan BonusPeriod = TimeSpan.FromHours(3);
        /// <summary>
        /// This is false when no previous sign-in is stored, including the very first sign-in.
        /// Otherwise it compares calendar dates only: a previous sign-in at 23:50 and a current one
        /// at 00:10 the next day gives true.
        /// </summary>
        public bool IsFirstSignInToday { get { return LastSignInTimePrev != null && LastSignInTimePrev.Value.Date != LastSignInTime.Date; } }
        /// <summary>
        /// This is an exact DateTime equality, so it holds only while the last sign-in time is
        /// still the registration time itself.
        /// </summary>
        public bool IsFirstSignInEver { get { return LastSignInTime.Equals(CommonData.RegistrationTime); } }
        public DateTime LastSignInTime { get { return CommonData.LastSignInTime; } }
        public DateTime? LastSignInTimePrev { get { return CommonData.LastSignInTimePrev; } }

        /// <summary>
        /// This never returns null: a missing list becomes an empty sequence, and a present list is
        /// wrapped read-only.
        /// </summary>
        public IEnumerable<AllianceAchievementUserInfo> AllianceAchievements
        {
            get { return StatsData.AllianceAchievementsExtended != null ? StatsData.AllianceAchievementsExtended.AsReadOnly() : Enumerable.Empty<AllianceAchievementUserInfo>(); }
        }

        /// <summary>
        /// Unlike AllianceAchievements, this returns null when the underlying list is null, so
        /// callers must check.
        /// </summary>
        public ReadOnlyCollection<Deposit> Deposits
        {
            get { return StatsData.Deposits == null ? null : StatsData.Deposits.AsReadOnly(); }
        }

        /// <summary>
        /// This returns the stored list as is, which may be null and is not wrapped read-only.
        /// </summary>
        public IEnumerable<Achievement> Achievements
        {
            get { return StatsData.Achievements; }
        }

        public FreeGiftsInfo FreeGifts
        {
            get { return StatsData.FreeGifts; }
        }

        /// <summary>
        /// Each case returns one counter from StatsData widened to double. ResourcesMining is the
        /// Capacity() total of MinedResources, not a single resource. The resource cases throw
        /// NullReferenceException if MinedResources or TreasuresCollected is null. Any stat type
        /// without a case throws ArgumentOutOfRangeException, which also escapes
        /// ProcessSocialAchievements.
        /// </summary>
        public double GetValue(StatsTypeId typeId)
        {
            switch (typeId)
            {
                case StatsTypeId.RatingTop10:                    
                    return StatsData.ReachedTop10;
                case StatsTypeId.RatingWin:                    
                    return StatsData.WonRating;
                case StatsTypeId.SectorsLiberation:                    
                    return StatsData.LiberatedOtherSectors;
                case StatsTypeId.ReinforcementsSent:                    
                    return StatsData.ReinforcementTroopsSent;
                case StatsTypeId.FunctionalBuildings:
                    return StatsData.FunctionalBuildingsFinished;                    
                case StatsTypeId.FunctionalBuildingsUpgrade:
                    return StatsData.FunctionalBuildingsUpgraded;                    
                case StatsTypeId.DecorBuildings:
                    return StatsData.DecorBuildingsFinished;                    
                case StatsTypeId.DefensiveBuildings:
                    return StatsData.DefensiveBuildingsFinished;                    
                case StatsTypeId.ResourcesMining:
                    return StatsData.MinedResources.Capacity();
                case StatsTypeId.MoneyMining:
                    return StatsData.MinedResources.Money;                    
                case StatsTypeId.TitaniteMining:
                    return StatsData.MinedResources.Titanite;
                case StatsTypeId.UraniumMining:
                    return StatsData.MinedResources.Uranium;                   
                case StatsTypeId.TechnologiesLearning:
                    return StatsData.TechnologiesLearned;                    
                case StatsTypeId.TechnologiesUpgrading:
                    return StatsData.TechnologiesUpgraded;                   
                case StatsTypeId.InfantryTroopsTraining:
                    return StatsData.InfantryTroopsBuilt;
                case StatsTypeId.ArmouredTroopsTraining:
                    return StatsData.ArmouredTroopsBuilt;
                case StatsTypeId.ArtilleryTroopsTraining:
                    return StatsData.ArtilleryTroopsBuilt;
                case StatsTypeId.AerospaceTroopsTraining:
                    return StatsData.AerospaceTroopsBuilt;
                case StatsTypeId.AttackingTroopsTraining:
                    return StatsData.AttackingTroopsBuilt;
                case StatsTypeId.DefensiveTroopsTraining:
                    return StatsData.DefensiveTroopsBuilt;                
                case StatsTypeId.SuccessfulIntelligence:
                    return StatsData.SuccessfulIntelligenceCount;                    
                case StatsTypeId.InvitedFriends:
                    return StatsData.FriendsInvitedCount;                    
                case StatsTypeId.ClanMembers:
                    return StatsData.ClanMembers;
                case StatsTypeId.OwnOffersAccepted:
                    return StatsData.OwnOffersAccepted;
                case StatsTypeId.TitaniumTreasureBoxes:
                    return StatsData.TreasuresCollected.Titanite;                    
                case StatsTypeId.UraniumTreasureBoxes:
                    return StatsData.TreasuresCollected.Uranium;                    
                case StatsTypeId.MoneyTreasureBoxes:
                    return StatsData.TreasuresCollected.Money;                    
                case StatsTypeId.CyborgsCreated:
                    return StatsData.CyborgsCreated;
                case StatsTypeId.CaravansSent:
                    return StatsData.CaravansSent;
                case StatsTypeId.DailyQuestCompleted:
                    return StatsData.DailyQuestCompleted;                
                case StatsTypeId.AllianceDailyQuestCompleted:
                    return StatsData.AllianceDailyQuestComoleted;                    
                case StatsTypeId.VipDailyQuestCompleted:
                    return StatsData.VipDailyQuestCompleted;                    
                case StatsTypeId.SuccessfulAttack:
                    return StatsData.SuccessfulAttackCount;                    
                default:
                    throw new ArgumentOutOfRangeException("typeId");
            }
        }

        /// <summary>
        /// UserStatsData.Update calls this through user.Stats on every update. It returns quietly
        /// when static quest data has no stats quest types. Otherwise it sends both dictionaries,
        /// even if they are empty.
        /// </summary>
        public void ProcessSocialAchievements()
        {
            var achievements = StaticData.Current.QuestData.StatsQuestTypes;
            if (achievements == null) return;
            var gameCenter = new Dictionary<string, int>();
            var googlePlay = new Dictionary<string, int>();
            foreach (var sType in achievements)
            {
                var completedTo = GetValue(sType.StatsId);
                foreach (var level in sType.Levels)
                {
                    // This is the percentage of the level's requirement reached, capped at 100.
                    // For example, 37 done of 50 required gives round(74.0) = 74, and 120 of 50
                    // gives 240, capped to 100.
                    var value = (int)Math.Min(Math.Round(completedTo / level.RequiredValue * 100), 100);
                    // Levels with no progress are not reported at all.
                    if (value <= 0) continue;
                    var gcId = level.GameCenterId;
                    var gpId = level.GooglePlayId;
                    // Dictionary.Add throws ArgumentException if two levels carry the same
                    // platform id, which aborts the whole report.
                    if (!string.IsNullOrEmpty(gcId))
                        gameCenter.Add(gcId, value);
                    if (!string.IsNullOrEmpty(gpId))
                        googlePlay.Add(gpId, value);
                }
            }
            AppModel.Social.GooglePlay.ReportAchievement(googlePlay);
            AppModel.Social.GameCenter.ReportAchievement(gameCenter);
        }

        /// <summary>
        /// This returns false for a null or empty string or one DateTime.TryParse rejects. The
        /// parsed time is converted to UTC before subtracting. A request later than
        /// NormalizationTime gives a negative difference and also passes.
        /// </summary>
        public bool IsBonusGiftRequest(string requestDate)
        {
            DateTime parsedRequestTime;

            return (requestDate != null && !String.IsNullOrEmpty(requestDate))
                && DateTime.TryParse(requestDate, out parsedRequestTime)
                && ((GameData.NormalizationTime - parsedRequestTime.ToUniversalTime()) <= BonusPeriod);
        }

        /// <summary>
        /// The result keeps only the gift's money, uranium and titanite, each halved and passed
        /// through Math.Round. Every other constructor argument is zero.
        /// </summary>
        public Resources RecalculateExpiredGift(FreeGift gift)
        {
            return new Resources(0, Math.Round(gift.Resources.Money / 2), Math.Round(gift.Resources.Uranium / 2), Math.Round(gift.Resources.Titanite / 2), 0, 0, 0);
        }

        /// <summary>
        /// This returns 0 when there is no gift info or no pending gift. Otherwise it is the cap
        /// minus today's accepted count, e.g. 10 − 3 = 7.
        /// </summary>
        public int GetAvailableGiftsQuantity()
        {
            return FreeGifts == null || FreeGifts.Gifts.Count == 0 ? 0 : (MaxGiftsPerDayToAccept - FreeGifts.AcceptedToday);
        }

        /// <summary>
        /// func chooses which bonus field to add up. Entries count only with an ActiveLevel above
        /// zero and a type known to static alliance data, e.g. two active levels with bonuses 0.05
        /// and 0.1 give 0.15.
        /// </summary>
        public double GetAchievementBonusSum(Func<AlianceAchievementBonusInfo, double> func)
        {
            if (StatsData.AllianceAchievementsExtended == null) return 0;
            var sum = 0d;
            foreach (var itemType in StatsData.AllianceAchievementsExtended)
            {
                var achievementType = StaticData.Current.AllianceData.GetAchievementType(itemType.TypeId);
                if (itemType.ActiveLevel != null && itemType.ActiveLevel > 0 && achievementType != null)
                {
                    sum += func(achievementType.GetLevelInfo(itemType.ActiveLevel.Value).BonusInfo);
                }
            }
            return sum;
        }
    }
}
