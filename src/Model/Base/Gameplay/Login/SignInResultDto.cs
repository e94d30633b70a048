/*
 * Main payload returned by sign-in. It carries where to connect next (redirection, server and
 * content addresses, session and segment), server time and refresh settings, and chat room limits.
 * It also holds sign-in history flags, the user with friends and notes, and quests, discounts and
 * store products. The rest covers VIP and purchase flags, A/B test groups, dynamic mine settings
 * and referral data.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Locations.DynamicMines;
using Assets.Model.Base.Gameplay.Users;
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Payments;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Users.Notes;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class SignInResultDto
    {
        /// <summary>
        /// Address of another segment to sign in to; SignInCmd's second constructor can resend the
        /// same request to such an address.
        /// </summary>
        [Json("r")]
        public String RedirectionSegmentAddress;

        [Json("a")]
        public List<String> ServerAddresses;

        [Json("w")]
        public string ContentAddress;

        [Json("k")]
        public string SessionId;

        [Json("c")]
        public string LocaleName;

        [Json("s")]
        public String StaticDataHash;

        [Json("i")]
        public int SegmentId;

        [Json("t")]
        public DateTime ServerTime;

        /// <summary>
        /// A timeout in milliseconds; 60000 would be one minute.
        /// </summary>
        [Json("e")]
        public long RefreshTimeoutMs;

        /// <summary>
        /// Chat limits: users per radio room, users per regional room, and messages kept per room.
        /// </summary>
        [Json("chu")]
        public int ChatUsersPerRadioRoom;

        [Json("chr")]
        public int ChatUsersPerRegionalRoom;

        [Json("chm")]
        public int ChatMaxMessagesPerRoom;

        [Json("auto")]
        public bool AutoRefreshEnabled;

        /// <summary>
        /// Flags about this sign-in: a brand-new user, the first sign-in today, and registration
        /// today.
        /// </summary>
        [Json("n")]
        public bool IsNewUser;

        [Json("g")]
        public bool FirstSignInToday;

        [Json("x")]
        public bool RegisteredToday;

        [Json("u")]
        public User User;

        [Json("f")]
        public List<long> UserFriendIds;

        [Json("o")]
        public List<UserNote> UserNotes;

        [Json("z")]
        public List<string> SignInParameters;

        [Json("lm")]
        public List<GlobalMessage> LastGlobalMessages;

        [Json("l")]
        public List<LocationNote> LocationNotes;

        [Json("y")]
        public List<AllianceNote> AllianceNotes;

        [Json("rp")]
        public Dictionary<int, double> ResurrectionPrices;

        [Json("q")]
        public List<Quest> Quests;

        [Json("asd")]
        public List<GlobalEvent> ActiveStaticDiscounts;

        [Json("usd")]
        public List<GlobalEvent> UpcomingStaticDiscounts;

        [Json("up")]
        public List<IapProduct> UnityProducts;

        [Json("lv")]
        public int LastClientVersion;

        /// <summary>
        /// These nullable flags have a third state, null, besides true and false.
        /// </summary>
        [Json("be")]
        public bool? IsPurchasedPackageForAtLeast20;

        [Json("vl")]
        public bool? VipLevelUp;

        [Json("va")]
        public bool? VipActivated;

        [Json("gi")]
        public int GameId;

        [Json("gc")]
        public string ClusterGroup;

        [Json("j")]
        public List<int> AbTestGroupIds;

        [Json("dmc")]
        public DynamicMinesConfiguration DynamicMinesConfiguration;

        [Json("dmr")]
        public Resources DynamicMineResourcesCoeff;

        [Json("ref")]
        public string ReferralData;
    }
}
