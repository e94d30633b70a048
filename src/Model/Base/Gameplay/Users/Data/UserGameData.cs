/*
 * Defines JSON-mapped user game state and merges another instance of the same data into a live
 * copy. Each IUpdatable type copies fields from the other instance in Update and folds its own
 * fields into an int in CalcHash by repeatedly multiplying by 397 and XOR-ing the next field's
 * hash, with overflow wrapping under unchecked. UserGameData is the root: its Update copies
 * top-level fields directly, hands each nested part to UpdatableUtils.Update with the
 * UserEditContext, and then enqueues VIP events and refreshes workers and buying. UserCommonData
 * also takes part in normalization by producing an event at each midnight, and UserGameData
 * supplies the list of objects that take part.
 */
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Artifacts;
using Assets.Model.Base.Gameplay.Bluelight.Data;
using Assets.Model.Base.Gameplay.Chat;
using Assets.Model.Base.Gameplay.Character.Data;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Gems.Data;
using Assets.Model.Base.Gameplay.Invitation;
using Assets.Model.Base.Gameplay.Inventory;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Normalization;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.ResourcesConversion;
using Assets.Model.Base.Gameplay.ResourcesConversion.Data;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.Model.Base.Gameplay.SessionChest;
using Assets.Model.Base.Gameplay.Shop.BlackMarket;
using Assets.Model.Base.Gameplay.Skills;
using Assets.Model.Base.Gameplay.Stats;
using Assets.Model.Base.Gameplay.Technologies;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Gameplay.Vip;
using Assets.Model.Base.Gameplay.Vip.Data;
using Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace Assets.Model.Base.Gameplay.Users.Data
{
    /// <summary>
    /// Offer record whose Update takes Number, Price and BuyDate from the other instance but leaves
    /// TypeId as it is, so the receiver keeps its own type id.
    /// </summary>
    public class SpecialOffer : IUpdatable<SpecialOffer>
    {
        [Json("i")]
        public int TypeId;

        /// <summary>
        /// Nullable, and a null Number hashes to 0, the same as a Number of 0, so CalcHash cannot
        /// tell those two apart.
        /// </summary>
        [Json("n")]
        public long? Number;

        [Json("p")]
        public Resources Price;

        [Json("d")]
        public DateTime? BuyDate;

        #region Equals, GetHashCode

        /// <summary>
        /// Plain field copy that raises no events; Price is taken by reference, so both instances
        /// share the same Resources object afterwards.
        /// </summary>
        public void Update(UserEditContext user, SpecialOffer other)
        {
            Number = other.Number;
            Price = other.Price;
            BuyDate = other.BuyDate;
        }

        /// <summary>
        /// Worked example: TypeId 2 with all other fields null gives 2*397 = 794, then 794*397 =
        /// 315218, then 315218*397 = 125141546, because each null field XORs in 0.
        /// </summary>
        public int CalcHash()
        {
            unchecked
            {
                int hash = TypeId;
                hash = hash * 397 ^ Number.GetHashCode();
                hash = hash * 397 ^ BuyDate.GetHashCode();
                hash = hash * 397 ^ (Price == null ? 0 : Price.GetHashCode());
                return hash;
            }
        }

        #endregion
    }

    /// <summary>
    /// Level, resources and experience; its Update is where level-up and experience-change events
    /// for the user start.
    /// </summary>
    public class UserAccount : IUpdatable<UserAccount>
    {
        [Json("l")]
        public int Level;

        [Json("r")]
        public Resources Resources;

        [Json("x")]
        public long Experience;

        #region Equals, GetHashCode

        /// <summary>
        /// Resources is replaced unconditionally and raises no event of its own; only experience
        /// and level changes are signalled.
        /// </summary>
        public void Update(UserEditContext user, UserAccount other)
        {
            Resources = other.Resources;

            // Captured before Level is overwritten, so it still holds the previous level when it
            // is handed to user.Experience below.
            int oldLevel = Level;
            // Both updates run as separate statements before the test, so Level is always updated
            // even when Experience already changed; folding them into one || expression would skip
            // the second call.
            bool expChanged = UpdatableUtils.Update(ref Experience, other.Experience);
            bool levelChanged = UpdatableUtils.Update(ref Level, other.Level);

            // A change to either value reports the current Experience, so a level-only change
            // still re-reports the unchanged experience.
            if (expChanged || levelChanged)
            {
                AppModel.Social.ReportRaiting(Assets.Model.Base.Common.SocialInteraction.SocialManager.Boadrs.Experience, Experience);
                user.Experience.OnChanged.Enqueue();
            }

            if (levelChanged)
            {
                AppModel.UserNotes.UpdateLevel(user.Id, Level);
                // OldLevel is set before OnLevelChanged is enqueued, so anything reading it for
                // that event sees the level held before this update.
                user.Experience.OldLevel = oldLevel;
                user.Experience.OnLevelChanged.Enqueue();
            }
        }

        /// <summary>
        /// Mixes Level, then Resources (null gives 0), then Experience, in that fixed order;
        /// reordering would change every stored hash value.
        /// </summary>
        public int CalcHash()
        {
            unchecked
            {
                int hash = Level;
                hash = hash * 397 ^ (Resources == null ? 0 : Resources.GetHashCode());
                hash = hash * 397 ^ Experience.GetHashCode();
                return hash;
            }
        }

        #endregion
    }

    /// <summary>
    /// General per-user bookkeeping: sign-in and activity times, bought kits, offers, sessions and
    /// message counters. It also joins normalization through GetNextEvent.
    /// </summary>
    public class UserCommonData : INormalizable, IUpdatable<UserCommonData>
    {
        [Json("r")]
        public DateTime RegistrationTime;

        [Json("z")]
        public UserRegType RegType;

        [Json("v")]
        public DateTime LastSignInTime;

        [Json("v2")]
        public DateTime? LastSignInTimePrev;

        [Json("ip")]
        public string LastSignInIp;

        [Json("e")]
        public DateTime LastActivityTime;

        [Json("u")]
        public DateTime? LastLevelUpTime;

        [Json("i")]
        public string InviterSocialId;

        [Json("cn")]
        public SocialInvitationNetworkId SocialInvitationNetworkId;

        [Json("gb")]
        public int? RecievedEntryBonuses;

        [Json("l")]
        public int LoyaltyProgramDaysLeft;

        /// <summary>
        /// A null list hashes as 0 in CalcHash; Update assigns the other instance's list reference
        /// rather than copying its items.
        /// </summary>
        [Json("t")]
        public List<int> BoughtTroopKitIds;

        [Json("k")]
        public DateTime? ResourcesKitBuyDate;

        [Json("y")]
        public List<int> BoughtResourceKitIds;

        /// <summary>
        /// Update replaces the whole list reference and does not call SpecialOffer.Update on the
        /// items, while CalcHash folds the items in through UpdatableUtils.CalcHash.
        /// </summary>
        [Json("o")]
        public List<SpecialOffer> SpecialOffers;

        [Json("d")]
        public long PlayedDays;

        [Json("g")]
        public long TotalInGameTimeMs;

        [Json("s")]
        public List<UserSessionInfo> LastUserSessions;

        [Json("m")]
        public int SentMineMessages;

        [Json("c")]
        public int SentCyborgMessages;

        [Json("a")]
        public int SentArtifactMessages;

        [Json("q")]
        public int SentInstructions;

        [Json("f")]
        public int SentFbPreliminaryAllianceInstructionMessages;

        [Json("rc")]
        public bool ResetDeviceCache;

        [Json("ll")]
        public long LastLogicSessionId;

        [Json("nf")]
        public DateTime? NppFirstPresentationTime;

        [Json("np")]
        public DateTime? NppLastPresentationTime;

        [Json("nn")]
        public DateTime? NppNextPresentationTime;

        [Json("vp")]
        public bool IsVip;

        [Json("bc")]
        public long? BanCurseId;

        #region Equals, GetHashCode

        /// <summary>
        /// Straight field-by-field copy with no events; the four lists are taken by reference, so
        /// after the call this instance and other share the same list objects.
        /// </summary>
        public void Update(UserEditContext user, UserCommonData other)
        {
            RegistrationTime = other.RegistrationTime;
            RegType = other.RegType;
            LastSignInTime = other.LastSignInTime;
            LastSignInTimePrev = other.LastSignInTimePrev;
            LastSignInIp = other.LastSignInIp;
            LastActivityTime = other.LastActivityTime;
            LastLevelUpTime = other.LastLevelUpTime;
            InviterSocialId = other.InviterSocialId;
            RecievedEntryBonuses = other.RecievedEntryBonuses;
            LoyaltyProgramDaysLeft = other.LoyaltyProgramDaysLeft;
            BoughtTroopKitIds = other.BoughtTroopKitIds;
            ResourcesKitBuyDate = other.ResourcesKitBuyDate;
            BoughtResourceKitIds = other.BoughtResourceKitIds;
            PlayedDays = other.PlayedDays;
            TotalInGameTimeMs = other.TotalInGameTimeMs;
            SentMineMessages = other.SentMineMessages;
            SentCyborgMessages = other.SentCyborgMessages;
            SentArtifactMessages = other.SentArtifactMessages;
            SentInstructions = other.SentInstructions;
            SentFbPreliminaryAllianceInstructionMessages = other.SentFbPreliminaryAllianceInstructionMessages;
            ResetDeviceCache = other.ResetDeviceCache;
            LastLogicSessionId = other.LastLogicSessionId;
            NppFirstPresentationTime = other.NppFirstPresentationTime;
            NppLastPresentationTime = other.NppLastPresentationTime;
            NppNextPresentationTime = other.NppNextPresentationTime;
            IsVip = other.IsVip;
            BanCurseId = other.BanCurseId;
            SpecialOffers = other.SpecialOffers;
            LastUserSessions = other.LastUserSessions;
        }

        /// <summary>
        /// Fields are mixed in a fixed order and the lists come last; any field added here changes
        /// the hash of every existing instance.
        /// </summary>
        public int CalcHash()
        {
            unchecked
            {
                int hash = RegistrationTime.GetHashCode();
                // The enum is mixed in through its int value.
                hash = hash * 397 ^ (int)RegType;
                hash = hash * 397 ^ LastSignInTime.GetHashCode();
                hash = hash * 397 ^ LastSignInTimePrev.GetHashCode();
                hash = hash * 397 ^ (LastSignInIp == null ? 0 : LastSignInIp.GetHashCode());
                hash = hash * 397 ^ LastActivityTime.GetHashCode();
                hash = hash * 397 ^ LastLevelUpTime.GetHashCode();
                hash = hash * 397 ^ (InviterSocialId == null ? 0 : InviterSocialId.GetHashCode());
                // Nullable fields such as this one hash to 0 when empty, the same as a stored
                // value of 0.
                hash = hash * 397 ^ RecievedEntryBonuses.GetHashCode();
                hash = hash * 397 ^ LoyaltyProgramDaysLeft;
                hash = hash * 397 ^ (ResourcesKitBuyDate.GetHashCode());
                hash = hash * 397 ^ (PlayedDays.GetHashCode());
                hash = hash * 397 ^ (TotalInGameTimeMs.GetHashCode());
                hash = hash * 397 ^ SentMineMessages;
                hash = hash * 397 ^ SentCyborgMessages;
                hash = hash * 397 ^ SentArtifactMessages;
                hash = hash * 397 ^ SentInstructions;
                hash = hash * 397 ^ SentFbPreliminaryAllianceInstructionMessages;
                hash = hash * 397 ^ ResetDeviceCache.GetHashCode();
                hash = hash * 397 ^ LastLogicSessionId.GetHashCode();
                hash = hash * 397 ^ NppFirstPresentationTime.GetHashCode();
                hash = hash * 397 ^ NppLastPresentationTime.GetHashCode();
                hash = hash * 397 ^ NppNextPresentationTime.GetHashCode();
                hash = hash * 397 ^ IsVip.GetHashCode();
                hash = hash * 397 ^ BanCurseId.GetHashCode();

                // Each list contributes 0 when null, otherwise the combined hash
                // UpdatableUtils.CalcHash gives for its items.
                hash = hash * 397 ^ (BoughtResourceKitIds == null ? 0 : UpdatableUtils.CalcHash(BoughtResourceKitIds));
                hash = hash * 397 ^ (LastUserSessions == null ? 0 : UpdatableUtils.CalcHash(LastUserSessions));
                hash = hash * 397 ^ (SpecialOffers == null ? 0 : UpdatableUtils.CalcHash(SpecialOffers));
                hash = hash * 397 ^ (BoughtTroopKitIds == null ? 0 : UpdatableUtils.CalcHash(BoughtTroopKitIds));

                return hash;
            }
        }

        #endregion

        #region INormalizable

        /// <summary>
        /// Returns an event for the first midnight after the user's current normalization time if
        /// that midnight is no later than time, otherwise null.
        /// </summary>
        public INEvent GetNextEvent(UserEditContext user, DateTime time)
        {
            var current = user.Normalization.Time;
            // Adding a day and then taking Date gives the next midnight. For example, a current
            // time of 22:30 gives 00:00 of the following day, which is always later than current.
            var nextEventTime = current.AddDays(1).Date;

            // Since nextEventTime is always after current, the result in practice depends on the
            // second test. Normalizing to 01:00 the next day yields an event at that midnight,
            // while normalizing to 23:59 the same day yields null.
            return current < nextEventTime && nextEventTime <= time
                ? new NEvent(nextEventTime)
                : null;
        }

        #endregion
    }

    /// <summary>
    /// One entry of LastUserSessions, giving a start time and the in-game milliseconds counted for
    /// it; it has no Update or hash of its own.
    /// </summary>
    public class UserSessionInfo
    {
        [Json("s")]
        public DateTime StartTime;

        [Json("t")]
        public long InGameTimeMs;
    }

    /// <summary>
    /// Root of a user's game state. It holds one field per gameplay area, merges another instance
    /// into this one, and lists the parts that take part in normalization.
    /// </summary>
    public class UserGameData : IUpdatable<UserGameData>
    {
        /// <summary>
        /// Set both by a full Update and by UpdateOnPartialUserRefresh.
        /// </summary>
        [Json("r")]
        public long Revision;

        /// <summary>
        /// Only a full Update changes this field; UpdateOnPartialUserRefresh does not store the
        /// time it receives.
        /// </summary>
        [Json("t")]
        public DateTime NormalizationTime;

        [Json("a")]
        public UserAccount Account;

        [Json("map")]
        public MapPos MapPos;

        [Json("ms")]
        public MapStateId MapStateId;

        /// <summary>
        /// Copied as is by Update, including null, unlike MapPos, which is only replaced by a
        /// non-null value.
        /// </summary>
        [Json("map2")]
        public MapPos ChangingToMapPos;

        [Json("ud")]
        public UserMapData MapData;

        [Json("cd")]
        public UserCommonData CommonData;

        [Json("md")]
        public UserMessageData MessageData;

        [Json("sd")]
        public Sector Sector;

        [Json("td")]
        public UserTroopsData TroopsData;

        [Json("hd")]
        public TechnologyCenter TechnologyCenter;

        [Json("dd")]
        public DrawingArchive DrawingArchive;

        [Json("wd")]
        public UserWorldData WorldData;

        [Json("ad")]
        public ConstructionData ConstructionData;

        [Json("ku")]
        public KnownUsersData KnownUsersData;

        [Json("pd")]
        public UserStatsData StatsData;

        [Json("sk")]
        public UserCitySkinData CitySkinsData;

        [Json("ad2")]
        public UserArtifactData ArtifactData;

        [Json("aa")]
        public UserAllianceData AllianceData;

        [Json("qd")]
        public UserQuestData QuestData;

        [Json("bm")]
        public UserBlackMarketData BlackMarketData;

        [Json("ra")]
        public UserRaidData RaidData;

        [Json("sa")]
        public UserSkillData SkillData;

        [Json("bc")]
        public UserResourcesConversionData ResourcesConversionData;

        [Json("gm")]
        public UserGlobalMessageData GlobalMessagesData;

        [Json("ed")]
        public UserGemData GemData;

        [Json("vd")]
        public UserVipData VipData;

        [Json("bl")]
        public UserBluelightData BluelightData;

        [Json("lp")]
        public UserLoyalityProgramData LoyalityProgramData;

        [Json("id")]
        public UserInvitationData InvitationData;

        /// <summary>
        /// The known users data, where the extra favourite users the user keeps are counted.
        /// </summary>
        public KnownUsersData Invitation { get { return KnownUsersData; } }

        [Json("vn")]
        public UserInventoryData InventoryData;

        /// <summary>
        /// The user's chests: the inventory, which holds them as its sealed items.
        /// </summary>
        [JsonSkip]
        public UserInventoryData ChestsData
        {
            get { return InventoryData; }
        }

        [Json("ap")]
        public UserCharacterData CharacterData;

        [Json("ch")]
        public UserSessionChestData SessionChestData;

        [Json("u")]
        public UnityNotificationData UnityNotificationData;

        [Json("s")]
        public UserGameSettings UserGameSettings;

        [Json("z")]
        public UserChatSettings UserChatSettings;

        [Json("ef")]
        public EffectData EffectData;

        /// <summary>
        /// Lazily filled by GetNormalizableList and then reused on later calls.
        /// </summary>
        private List<INormalizable> _normalizableList;
        /// <summary>
        /// Logger keyed on UserGameData, found by reflection while the static field initializer
        /// runs.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #region Normalizable

        /// <summary>
        /// Built on the first call and cached, so later calls return the same list holding the
        /// objects those fields referenced at that first call. TroopsData must be non-null then,
        /// because its TroopsFactory is read. The singleton entries are shared instances, not
        /// per-user fields.
        /// </summary>
        public ICollection<INormalizable> GetNormalizableList()
        {
            return (_normalizableList ?? (_normalizableList = new List<INormalizable>
            {
                Sector,
                TechnologyCenter,
                TroopsData.TroopsFactory,
                WorldData,
                ConstructionData,
                CommonData,
                ArtifactData,
                SkillNormalizable.Instance,
                ResourcesConversionNormalizable.Instance,
                UserVipNormalizable.Instance,
                InventoryNormalizable.Instance,
                UserEffectNormalizable.Instance,
            }));
        }

        #endregion

        #region Partial Data Update

        /// <summary>
        /// Handles a partial refresh: it stores the revision and reports only whether a
        /// normalization time was given. The time value itself is neither stored nor checked.
        /// </summary>
        public bool UpdateOnPartialUserRefresh(long revision, DateTime? normalizationTime)
        {
            Revision = revision;

            if (normalizationTime.HasValue)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Equals, GetHashCode

        /// <summary>
        /// Full merge of another instance into this one. Scalars and a few parts are assigned
        /// directly, while the rest go through UpdatableUtils.Update with the user context so their
        /// own Update methods can raise events. Follow-up refreshes run last, and a warning is
        /// logged if the whole merge takes over 100 ms.
        /// </summary>
        public void Update(UserEditContext user, UserGameData other)
        {
            var stopwatch = Stopwatch.StartNew();


            Revision = other.Revision;
            NormalizationTime = other.NormalizationTime;

            MapStateId = other.MapStateId;
            ChangingToMapPos = other.ChangingToMapPos;

            // Taken before the MapPos check and unconditionally, so map data follows the other
            // instance even when the position does not change.
            MapData = other.MapData;
            // A null incoming position leaves the current one untouched, and an equal one raises
            // no event.
            if (other.MapPos != null && !other.MapPos.Equals(MapPos))
            {
                // Notes are only swapped when there was an old position to swap from; the first
                // position ever set skips this.
                if (MapPos != null)
                {
                    AppModel.UserNotes.SwapMapPos(user.Id, MapPos, other.MapPos);
                }
                // The field is assigned before OnMapPosChanged is enqueued, so anything reading it
                // for that event sees the new position.
                MapPos = other.MapPos;
                user.Units.OnMapPosChanged.Enqueue();
            }

            // Each nested part is handed to UpdatableUtils.Update by reference with the user
            // context, one after another in this fixed order.
            UpdatableUtils.Update(user, ref Account, other.Account);
            UpdatableUtils.Update(user, ref CommonData, other.CommonData);
            UpdatableUtils.Update(user, ref MessageData, other.MessageData);
            UpdatableUtils.Update(user, ref Sector, other.Sector);
            UpdatableUtils.Update(user, ref TroopsData, other.TroopsData);
            UpdatableUtils.Update(user, ref TechnologyCenter, other.TechnologyCenter);
            UpdatableUtils.Update(user, ref DrawingArchive, other.DrawingArchive);
            UpdatableUtils.Update(user, ref WorldData, other.WorldData);
            UpdatableUtils.Update(user, ref ConstructionData, other.ConstructionData);
            UpdatableUtils.Update(user, ref KnownUsersData, other.KnownUsersData);
            UpdatableUtils.Update(user, ref StatsData, other.StatsData);
            UpdatableUtils.Update(user, ref CitySkinsData, other.CitySkinsData);
            UpdatableUtils.Update(user, ref ArtifactData, other.ArtifactData);
            UpdatableUtils.Update(user, ref AllianceData, other.AllianceData);
            UpdatableUtils.Update(user, ref QuestData, other.QuestData);
            UpdatableUtils.Update(user, ref BlackMarketData, other.BlackMarketData);
            UpdatableUtils.Update(user, ref RaidData, other.RaidData);
            UpdatableUtils.Update(user, ref SkillData, other.SkillData);
            UpdatableUtils.Update(user, ref ResourcesConversionData, other.ResourcesConversionData);
            UpdatableUtils.Update(user, ref GlobalMessagesData, other.GlobalMessagesData);
            UpdatableUtils.Update(user, ref GemData, other.GemData);
            UpdatableUtils.Update(user, ref BluelightData, other.BluelightData);
            UpdatableUtils.Update(user, ref LoyalityProgramData, other.LoyalityProgramData);
            UpdatableUtils.Update(user, ref InvitationData, other.InvitationData);
            UpdatableUtils.Update(user, ref InventoryData, other.InventoryData);
            // The only part updated with an extra callback, which enqueues the session chest's
            // ChestChanged event for the user.
            UpdatableUtils.Update(user, ref SessionChestData, other.SessionChestData, u => u.SessionChest.ChestChanged.Enqueue());
            UpdatableUtils.Update(user, ref UserGameSettings, other.UserGameSettings);
            UpdatableUtils.Update(user, ref CharacterData, other.CharacterData);
            UpdatableUtils.Update(user, ref EffectData, other.EffectData);

            // These three parts are assigned by reference without going through
            // UpdatableUtils.Update, so their own update logic and events do not run here.
            UnityNotificationData = other.UnityNotificationData;

            UserChatSettings = other.UserChatSettings;
            VipData = other.VipData;

            // Both VIP events are enqueued on every full update, whether or not VipData actually
            // changed.
            user.Vip.VipLevelChanged.Enqueue();
            user.Vip.VipActiveStateChanged.Enqueue();


            // Runs after every field above has been replaced, so workers and buying refresh from
            // the merged state.
            user.Workers.UpdateOnFullUserRefresh();
            user.Buying.UpdateOnFullUserRefresh();


            var msElapsed = stopwatch.ElapsedMilliseconds;
            // Only merges slower than 100 ms are logged; faster ones leave no trace.
            if (msElapsed > 100) Log.WarnFormat("FULL USER UPDATE (too slow): {0} ms", msElapsed);
        }

        /// <summary>
        /// Folds in the fields in a fixed order, each null part counting as 0.
        /// UnityNotificationData and SessionChestData are not mixed in.
        /// </summary>
        public int CalcHash()
        {
            unchecked
            {
                int hash = Revision.GetHashCode();
                hash = hash * 397 ^ NormalizationTime.GetHashCode();
                hash = hash * 397 ^ (Account == null ? 0 : Account.CalcHash());
                hash = hash * 397 ^ (MapPos == null ? 0 : MapPos.GetHashCode());
                hash = hash * 397 ^ MapStateId.GetHashCode();
                hash = hash * 397 ^ (ChangingToMapPos == null ? 0 : ChangingToMapPos.GetHashCode());
                hash = hash * 397 ^ (MapData == null ? 0 : MapData.GetHashCode());
                hash = hash * 397 ^ (CommonData == null ? 0 : CommonData.CalcHash());
                hash = hash * 397 ^ (MessageData == null ? 0 : MessageData.CalcHash());
                hash = hash * 397 ^ (Sector == null ? 0 : Sector.CalcHash());
                hash = hash * 397 ^ (TroopsData == null ? 0 : TroopsData.CalcHash());
                hash = hash * 397 ^ (TechnologyCenter == null ? 0 : TechnologyCenter.CalcHash());
                hash = hash * 397 ^ (DrawingArchive == null ? 0 : DrawingArchive.CalcHash());
                hash = hash * 397 ^ (WorldData == null ? 0 : WorldData.CalcHash());
                hash = hash * 397 ^ (ConstructionData == null ? 0 : ConstructionData.CalcHash());
                hash = hash * 397 ^ (KnownUsersData == null ? 0 : KnownUsersData.CalcHash());
                hash = hash * 397 ^ (StatsData == null ? 0 : StatsData.CalcHash());
                hash = hash * 397 ^ (CitySkinsData == null ? 0 : CitySkinsData.CalcHash());
                hash = hash * 397 ^ (ArtifactData == null ? 0 : ArtifactData.CalcHash());
                hash = hash * 397 ^ (AllianceData == null ? 0 : AllianceData.CalcHash());
                hash = hash * 397 ^ (QuestData == null ? 0 : QuestData.CalcHash());
                hash = hash * 397 ^ (BlackMarketData == null ? 0 : BlackMarketData.CalcHash());
                hash = hash * 397 ^ (RaidData == null ? 0 : RaidData.CalcHash());
                hash = hash * 397 ^ (SkillData == null ? 0 : SkillData.CalcHash());
                hash = hash * 397 ^ (ResourcesConversionData == null ? 0 : ResourcesConversionData.CalcHash());
                hash = hash * 397 ^ (GlobalMessagesData == null ? 0 : GlobalMessagesData.CalcHash());
                hash = hash * 397 ^ (GemData == null ? 0 : GemData.CalcHash());
                // VipData, UserChatSettings, EffectData, MapData and the map positions are mixed
                // in through GetHashCode rather than CalcHash.
                hash = hash * 397 ^ (VipData == null ? 0 : VipData.GetHashCode());
                hash = hash * 397 ^ (BluelightData == null ? 0 : BluelightData.CalcHash());
                hash = hash * 397 ^ (LoyalityProgramData == null ? 0 : LoyalityProgramData.CalcHash());
                hash = hash * 397 ^ (InvitationData == null ? 0 : InvitationData.CalcHash());
                hash = hash * 397 ^ (InventoryData == null ? 0 : InventoryData.CalcHash());
                hash = hash * 397 ^ (CharacterData == null ? 0 : CharacterData.CalcHash());
                hash = hash * 397 ^ (UserGameSettings == null ? 0 : UserGameSettings.CalcHash());
                hash = hash * 397 ^ (UserChatSettings == null ? 0 : UserChatSettings.GetHashCode());
                hash = hash * 397 ^ (EffectData == null ? 0 : EffectData.GetHashCode());
                return hash;
            }
        }

        #endregion
    }

    /// <summary>
    /// Client-side game settings whose Update always tells the user's game-settings listeners
    /// something changed.
    /// </summary>
    public class UserGameSettings : IUpdatable<UserGameSettings>
    {
        [Json("s")]
        public bool SoundsEnabled;

        [Json("m")]
        public bool MusicEnabled;

        [Json("l")]
        public bool SlidingSectorEnabled;

        [Json("g")]
        public bool MapGridEnabled;

        [Json("a")]
        public bool AnimationEnabled;

        [Json("f")]
        public bool InteractiveFullScreenMode;

        [Json("c")]
        public string LocaleName;

        /// <summary>
        /// Mixed into the hash through double.GetHashCode.
        /// </summary>
        [Json("z")]
        public double ZoomValue;

        #region Equals, GetHashCode

        /// <summary>
        /// Copies every setting and enqueues OnChanged on every call, even when no value differs.
        /// </summary>
        public void Update(UserEditContext user, UserGameSettings other)
        {
            SoundsEnabled = other.SoundsEnabled;
            MusicEnabled = other.MusicEnabled;
            SlidingSectorEnabled = other.SlidingSectorEnabled;
            MapGridEnabled = other.MapGridEnabled;
            AnimationEnabled = other.AnimationEnabled;
            InteractiveFullScreenMode = other.InteractiveFullScreenMode;
            LocaleName = other.LocaleName;
            ZoomValue = other.ZoomValue;

            user.GameSettings.OnChanged.Enqueue();
        }

        /// <summary>
        /// Each bool contributes 1 for true and 0 for false, and a null LocaleName contributes 0.
        /// </summary>
        public int CalcHash()
        {
            unchecked
            {
                int hash = SoundsEnabled.GetHashCode();
                hash = hash * 397 ^ SoundsEnabled.GetHashCode();
                hash = hash * 397 ^ MusicEnabled.GetHashCode();
                hash = hash * 397 ^ SlidingSectorEnabled.GetHashCode();
                hash = hash * 397 ^ MapGridEnabled.GetHashCode();
                hash = hash * 397 ^ AnimationEnabled.GetHashCode();
                hash = hash * 397 ^ InteractiveFullScreenMode.GetHashCode();
                hash = hash * 397 ^ ZoomValue.GetHashCode();
                hash = hash * 397 ^ (LocaleName == null ? 0 : LocaleName.GetHashCode());
                return hash;
            }
        }

        #endregion
    }

    /// <summary>
    /// A resource amount paired with a date; it has no Update or hash of its own.
    /// </summary>
    public class DailyResourceFlow
    {
        [Json("r")]
        public double Resources;

        [Json("d")]
        public DateTime Date;

        /// <summary>
        /// Leaves Resources at 0 and Date at the DateTime default, so the object can be created
        /// without arguments.
        /// </summary>
        public DailyResourceFlow()
        {
        }

        /// <summary>
        /// Stores both values exactly as given, with no rounding or date truncation.
        /// </summary>
        public DailyResourceFlow(double resources, DateTime date)
        {
            Resources = resources;
            Date = date;
        }
    }


}
