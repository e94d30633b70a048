/*
 * Request body of the sign-in call, filled in by SignInCmd. It carries the social identity and
 * friend ids, invitation source, tracking and referrer strings, timezone offset, known static data
 * hashes, bundle name, device info and network connection data.
 */
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Invitation;
using Assets.Model.Base.Gameplay.Logging;
using Assets.Model.Base.Gameplay.Users.Data;
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class SignInDto
    {
        [Json("s")]
        public UserSocialData UserSocialData;

        [Json("f")]
        public IEnumerable<string> FriendSocialIds;

        [Json("i")]
        public string InvitedByUserSocialId;

        [Json("cn")]
        public SocialInvitationNetworkId SocialInvitationNetworkId;

        /// <summary>
        /// Holds the "AID=" advertising tracking string, or null when no advertising id was
        /// available.
        /// </summary>
        [Json("l")]
        public string UrlParams;

        [Json("ref")]
        public string ReferrerUrlParams;

        /// <summary>
        /// Minutes from UTC at sign-in time; UTC+3 gives 180.
        /// </summary>
        [Json("t")]
        public double ClientTimezoneOffset;

        [Json("h")]
        public string[] KnownStaticDataHashes;

        [Json("bn")]
        public string BundleName;

        [Json("c")]
        public ClientInfo ClientInfo;
        
        [Json("lnc")]
        public NetworkConnectionDto NetworkConnectionDto;
        
    }
}
