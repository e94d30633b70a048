/*
 * JSON record of one social invitation: social id, optional game user id, name, optional date,
 * avatar URL and network, each under a one-letter key.
 */
using System;
using Json;

namespace Assets.Model.Base.Gameplay.Invitation
{
    public class SocialInvitation
    {
        [JsonAttribute("i")]
        public string UserSocialId;

        [JsonAttribute("u")]
        public long? UserId;

        [JsonAttribute("n")]
        public string Name;

        [JsonAttribute("d")]
        public DateTime? Date;

        [JsonAttribute("p")]
        public string AvatarUrl;

        [JsonAttribute("c")]
        public SocialInvitationNetworkId SocialInvitationNetworkId;
    }
}
