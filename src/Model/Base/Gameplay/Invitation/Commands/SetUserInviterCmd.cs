/*
 * Creates a "SetUserInviter" user-edit command carrying the inviter's social id and invitation
 * network. When applied, it writes both into the user's common data.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Invitation.Commands
{
    public class SetUserInviterCmd : UserEditCmd<SetUserInviterCmd.Input, Void>
    {
        public SetUserInviterCmd(string socialId, SocialInvitationNetworkId socialInvitationNetworkId)
        {
            EventCategory = EventCategory.Profile;
            Init("SetUserInviter",
                 new Input()
                     {
                         InviterSocialId = socialId,
                         SocialInvitationNetworkId = socialInvitationNetworkId
                                   });
        }

        /// <summary>
        /// Both values overwrite whatever was stored before, so a null social id clears it.
        /// </summary>
        protected override void Edit(UserEditContext user, Input input, Void output)
        {
            user.RawGameData.CommonData.InviterSocialId = input.InviterSocialId;
            user.RawGameData.CommonData.SocialInvitationNetworkId = input.SocialInvitationNetworkId;
        }

        public class Input
        {
            /// <summary>
            /// The one-letter JSON keys are the wire format, and renaming them changes what is
            /// sent.
            /// </summary>
            [JsonAttribute("i")]
            public string InviterSocialId;

            [JsonAttribute("c")]
            public SocialInvitationNetworkId SocialInvitationNetworkId;
        }
    }
}
