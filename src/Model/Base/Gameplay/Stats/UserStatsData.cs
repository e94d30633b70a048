/*
 * Holds a user's statistics as one serializable object, each field stored under the short JSON key
 * in its attribute. Update overwrites this instance from another one. Most fields are assigned
 * directly, and three achievement and offer lists are merged by key through
 * UserEditContext.UpdateAll. After that, Update triggers social achievement reporting and, when
 * ForceSendPayments is set, queues payment processing. CalcHash folds the fields into one int
 * through a fixed multiply-and-xor chain whose order determines the result.
 */
using System;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Users.Data;
using Json;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Misc.FreeGifts;

namespace Assets.Model.Base.Gameplay.Stats {
    /// <summary>
    /// The IUpdatable contract is met by Update, which copies state in from another instance.
    /// </summary>
    public class UserStatsData : IUpdatable<UserStatsData>
    {
        /// <summary>
        /// Each field is read and written under the key in its JsonAttribute, so changing a key
        /// stops data saved under the old key from being read into that field.
        /// </summary>
        [JsonAttribute("iu")]
        public int InvitedUsers;

        [JsonAttribute("ib")]
        public int InviterBonuses;

        [JsonAttribute("di")]
        public int LastDepositId;

        /// <summary>
        /// On a new instance this starts at -1, not 0, and GetValue returns it unchanged for the
        /// ClanMembers stat.
        /// </summary>
        [JsonAttribute("cm")]
        public int ClanMembers = -1;

        /// <summary>
        /// StatsWrapperReadOnly.Deposits passes null through when this list is null.
        /// </summary>
        [JsonAttribute("p")]
        public List<Deposit> Deposits;

        [JsonAttribute("y")] 
        public List<ThirdPartyPayment> ThirdPartyPayments;

        [JsonAttribute("h")]
        public List<SpecialOffer> SpecialOffersBought;

        [JsonAttribute("a")]
        public List<Achievement> Achievements;

        /// <summary>
        /// StatsWrapperReadOnly.AllianceAchievements and GetAchievementBonusSum both treat null
        /// here as an empty list.
        /// </summary>
        [JsonAttribute("ex")]
        public List<AllianceAchievementUserInfo> AllianceAchievementsExtended;

        [JsonAttribute("b")] 
        public List<Bonus> Bonuses;

        /// <summary>
        /// GetValue reads the money, uranium and titanite parts, plus the Capacity() total for
        /// ResourcesMining. A null value here makes those lookups throw.
        /// </summary>
        [JsonAttribute("r")]
        public Resources MinedResources;

        /// <summary>
        /// GetValue reads the titanite, uranium and money parts for the treasure box stats.
        /// </summary>
        [JsonAttribute("t")]
        public Resources TreasuresCollected;

        [JsonAttribute("rt")]
        public int ReachedTop10;

        [JsonAttribute("wr")]
        public int WonRating;

        [JsonAttribute("l")]
        public int LiberatedOtherSectors;

        [JsonAttribute("rs")]
        public long ReinforcementTroopsSent;

        [JsonAttribute("cs")]
        public long CaravansSent;

        [JsonAttribute("f")]
        public int FunctionalBuildingsFinished;

        [JsonAttribute("fu")]
        public int FunctionalBuildingsUpgraded;

        [JsonAttribute("d")]
        public int DecorBuildingsFinished;

        [JsonAttribute("db")]
        public int DefensiveBuildingsFinished;

        [JsonAttribute("tl")]
        public int TechnologiesLearned;

        [JsonAttribute("tu")]
        public int TechnologiesUpgraded;

        [JsonAttribute("ti")]
        public long InfantryTroopsBuilt;

        [JsonAttribute("ta")]
        public long ArmouredTroopsBuilt;

        [JsonAttribute("tr")]
        public long ArtilleryTroopsBuilt;

        [JsonAttribute("tv")]
        public long AerospaceTroopsBuilt;

        [JsonAttribute("at")]
        public long AttackingTroopsBuilt;

        [JsonAttribute("dt")]
        public long DefensiveTroopsBuilt;

        [JsonAttribute("it")]
        public long ReconTroopsBuilt;

        [JsonAttribute("i")]
        public long SuccessfulIntelligenceCount;

        [JsonAttribute("fi")]
        public long FriendsInvitedCount;

        [JsonAttribute("c")]
        public long OwnOffersAccepted;
                        
        [JsonAttribute("cc")]
        public long CyborgsCreated;

        [JsonAttribute("dc")]
        public long DailyQuestCompleted;

        /// <summary>
        /// The name is used as it stands: GetValue, Update and CalcHash all refer to it by this
        /// spelling.
        /// </summary>
        [JsonAttribute("ac")]
        public long AllianceDailyQuestComoleted;
          
        [JsonAttribute("ec")]
        public long VipDailyQuestCompleted;

        [JsonAttribute("si")]
        public long InvitationSent;

        [JsonAttribute("rf")]
        public long RegisteredFriends;

        [JsonAttribute("fr")]
        public long FriendsReached15;

        [JsonAttribute("j")]
        public long SuccessfulAttackCount;

        [JsonAttribute("o")] 
        public List<PaymentTransaction> OpenTransactions;

        [JsonAttribute("ct")]
        public List<PaymentTransaction> ClosedTransactions;

        [JsonAttribute("ra")]
        public bool RecountedAchievements;
        
        /// <summary>
        /// When this is null it adds 0 to CalcHash, since a Nullable without a value hashes to 0.
        /// </summary>
        [JsonAttribute("lb")]
        public DateTime? LastBattleDate;

        [JsonAttribute("kb")]
        public bool FilledUserInfo;

        /// <summary>
        /// GetAvailableGiftsQuantity treats null here, or an empty gift list, as zero gifts
        /// available.
        /// </summary>
        [JsonAttribute("fg")]
        public FreeGiftsInfo FreeGifts;

        [JsonAttribute("gj")]
        public GoldMoneyJournal GoldMoneyJournal;

        [JsonAttribute("lp")]
        public string LastPaymentMethod;

        [JsonAttribute("dp")]
        public double PurchasesDefencePower;

        [JsonAttribute("op")]
        public double PurchasesOffencePower;

        /// <summary>
        /// This is nullable so Update can reset it to null after acting on a true value; false and
        /// null are both ignored.
        /// </summary>
        [JsonAttribute("fs")]
        public bool? ForceSendPayments;

        [JsonAttribute("pi")]
        public int PowderedInventoryItems;

        /// <summary>
        /// The values are copied from other field by field. List fields such as Deposits, Bonuses
        /// and the transaction lists are assigned by reference, so this instance and other share
        /// those list objects afterwards. A null other throws NullReferenceException on the first
        /// line.
        /// </summary>
        public void Update(UserEditContext user, UserStatsData other)
        {
            InvitedUsers = other.InvitedUsers;
            InviterBonuses = other.InviterBonuses;
            LastDepositId = other.LastDepositId;
            Deposits = other.Deposits;
            ThirdPartyPayments = other.ThirdPartyPayments;

            MinedResources = other.MinedResources;
            TreasuresCollected = other.TreasuresCollected;
            ReachedTop10 = other.ReachedTop10;
            WonRating = other.WonRating;
            LiberatedOtherSectors = other.LiberatedOtherSectors;
            ReinforcementTroopsSent = other.ReinforcementTroopsSent;
            CaravansSent = other.CaravansSent;
            
            FunctionalBuildingsFinished = other.FunctionalBuildingsFinished;
            FunctionalBuildingsUpgraded = other.FunctionalBuildingsUpgraded;
            DecorBuildingsFinished = other.DecorBuildingsFinished;
            DefensiveBuildingsFinished = other.DefensiveBuildingsFinished;

            TechnologiesLearned = other.TechnologiesLearned;
            TechnologiesUpgraded = other.TechnologiesUpgraded;           

            InfantryTroopsBuilt = other.InfantryTroopsBuilt;
            ArmouredTroopsBuilt = other.ArmouredTroopsBuilt;
            ArtilleryTroopsBuilt = other.ArtilleryTroopsBuilt;
            AerospaceTroopsBuilt = other.AerospaceTroopsBuilt;
            AttackingTroopsBuilt = other.AttackingTroopsBuilt;
            DefensiveTroopsBuilt = other.DefensiveTroopsBuilt;
            ReconTroopsBuilt = other.ReconTroopsBuilt;

            SuccessfulIntelligenceCount = other.SuccessfulIntelligenceCount;
            FriendsInvitedCount = other.FriendsInvitedCount;            
            OwnOffersAccepted = other.OwnOffersAccepted;
            CyborgsCreated = other.CyborgsCreated;
            DailyQuestCompleted = other.DailyQuestCompleted;
            AllianceDailyQuestComoleted = other.AllianceDailyQuestComoleted;
            VipDailyQuestCompleted = other.VipDailyQuestCompleted;
            RecountedAchievements = other.RecountedAchievements;
            ClanMembers = other.ClanMembers;
            LastBattleDate = other.LastBattleDate;
            FilledUserInfo = other.FilledUserInfo;
            FreeGifts = other.FreeGifts;
            GoldMoneyJournal = other.GoldMoneyJournal;
            LastPaymentMethod = other.LastPaymentMethod;
            PurchasesDefencePower = other.PurchasesDefencePower;
            PurchasesOffencePower = other.PurchasesOffencePower;
            ForceSendPayments = other.ForceSendPayments;
            PowderedInventoryItems = other.PowderedInventoryItems;
            SuccessfulAttackCount = other.SuccessfulAttackCount;
            InvitationSent = other.InvitationSent;
            RegisteredFriends = other.RegisteredFriends;
            FriendsReached15 = other.FriendsReached15;
            OpenTransactions = other.OpenTransactions;
            ClosedTransactions = other.ClosedTransactions;

            // Only these three lists go through UpdateAll. The lambda decides which existing and
            // incoming items are the same entry: special offers by TypeId, achievements by TypeId
            // and Level together, alliance achievements by TypeId.
            user.UpdateAll(ref SpecialOffersBought, other.SpecialOffersBought,
                (t, o) => t.TypeId == o.TypeId);
            user.UpdateAll(ref Achievements, other.Achievements, (t, o) => t.TypeId == o.TypeId && t.Level == o.Level);
            user.UpdateAll(ref AllianceAchievementsExtended, other.AllianceAchievementsExtended,
                (t, o) => t.TypeId == o.TypeId);

            Bonuses = other.Bonuses;

            // This runs on every Update, after all counters and lists have been assigned. An
            // exception from it, such as a duplicate platform achievement id, leaves Update before
            // the payment step below.
            user.Stats.ProcessSocialAchievements();

            // The flag is cleared first so this object no longer holds the request. The call to
            // AppModel.Payments.ProcessLost is handed to AppModel.MainThread.DispatchOrEnqueue
            // under a named key rather than being invoked directly here.
            if (ForceSendPayments.HasValue && ForceSendPayments.Value)
            {
                ForceSendPayments = null;
                AppModel.MainThread.DispatchOrEnqueue("UserStatsData_Update.ForceProcessPayments", () => AppModel.Payments.ProcessLost());
            }
        }

        /// <summary>
        /// This starts from InvitedUsers, and each later value is mixed in as result = result * 397
        /// ^ value. For example, InvitedUsers 1 and InviterBonuses 2 give 397 ^ 2 = 399. Overflow
        /// wraps in C#'s default unchecked context. Reordering lines changes the result.
        /// </summary>
        public int CalcHash()
        {
            var result = InvitedUsers;
            result = (result * 397) ^ InviterBonuses;
            result = (result * 397) ^ LastDepositId;
            result = (result * 397) ^ ReachedTop10;
            result = (result * 397) ^ WonRating;
            result = (result * 397) ^ LiberatedOtherSectors;
            // long and double fields go through GetHashCode so they fit the int chain.
            result = (result * 397) ^ ReinforcementTroopsSent.GetHashCode();            
            result = (result * 397) ^ FunctionalBuildingsFinished;
            result = (result * 397) ^ FunctionalBuildingsUpgraded;
            result = (result * 397) ^ DecorBuildingsFinished;
            result = (result * 397) ^ DefensiveBuildingsFinished;
            result = (result * 397) ^ TechnologiesLearned;
            result = (result * 397) ^ TechnologiesUpgraded;
            result = (result * 397) ^ ClanMembers;
            result = (result * 397) ^ InfantryTroopsBuilt.GetHashCode();
            result = (result * 397) ^ ArmouredTroopsBuilt.GetHashCode();
            result = (result * 397) ^ ArtilleryTroopsBuilt.GetHashCode();
            result = (result * 397) ^ AerospaceTroopsBuilt.GetHashCode();
            result = (result * 397) ^ AttackingTroopsBuilt.GetHashCode();
            result = (result * 397) ^ DefensiveTroopsBuilt.GetHashCode();
            result = (result * 397) ^ ReconTroopsBuilt.GetHashCode();
            result = (result * 397) ^ SuccessfulIntelligenceCount.GetHashCode();
            result = (result * 397) ^ FriendsInvitedCount.GetHashCode();            
            result = (result * 397) ^ OwnOffersAccepted.GetHashCode();
            result = (result * 397) ^ CyborgsCreated.GetHashCode();            
            result = (result * 397) ^ RecountedAchievements.GetHashCode();
            result = (result * 397) ^ LastBattleDate.GetHashCode();
            result = (result * 397) ^ DailyQuestCompleted.GetHashCode();
            result = (result * 397) ^ AllianceDailyQuestComoleted.GetHashCode();
            result = (result * 397) ^ VipDailyQuestCompleted.GetHashCode();            
            result = (result * 397) ^ CaravansSent.GetHashCode();
            result = (result * 397) ^ FilledUserInfo.GetHashCode();
            result = (result * 397) ^ PurchasesDefencePower.GetHashCode();
            result = (result * 397) ^ PurchasesOffencePower.GetHashCode();
            // List<T> does not override GetHashCode, so this term changes only when a different
            // list object is assigned, not when the same list's contents change.
            result = (result * 397) ^ ((Deposits == null) ? 0 : Deposits.GetHashCode());
            result = (result * 397) ^ ((ThirdPartyPayments == null) ? 0 : ThirdPartyPayments.GetHashCode());
            result = (result * 397) ^ ((FreeGifts == null) ? 0 : FreeGifts.GetHashCode());
            result = (result * 397) ^ ((GoldMoneyJournal == null) ? 0 : GoldMoneyJournal.GetHashCode());
            result = (result * 397) ^ ((LastPaymentMethod == null) ? 0 : LastPaymentMethod.GetHashCode());
            result = (result * 397) ^ ((MinedResources == null) ? 0 : MinedResources.GetHashCode());
            result = (result * 397) ^ ((TreasuresCollected == null) ? 0 : TreasuresCollected.GetHashCode());
            // These lists are hashed from their items through each item's own CalcHash. Bonuses
            // are passed to UpdatableUtils.CalcHash without a selector.
            result = (result * 397) ^ ((SpecialOffersBought == null) ? 0 : UpdatableUtils.CalcHash(SpecialOffersBought, o => o.CalcHash()));
            result = (result * 397) ^ (ForceSendPayments == null ? 0 : ForceSendPayments.GetHashCode());
            result = (result * 397) ^ ((Achievements == null) ? 0 : UpdatableUtils.CalcHash(Achievements, o => o.CalcHash()));
            result = (result * 397) ^ ((AllianceAchievementsExtended == null) ? 0 : UpdatableUtils.CalcHash(AllianceAchievementsExtended, o => o.CalcHash()));
            result = (result * 397) ^ ((Bonuses == null) ? 0 : UpdatableUtils.CalcHash(Bonuses));            
            return result;
        }
    }
}
