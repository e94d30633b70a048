using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    /// <summary>
    /// Inviting may return a pending invitation or, for a user joined at once, a new member.
    /// Either, both or neither field can be null.
    /// </summary>
    public class AllianceInviteUserCmd : AllianceCmd<long, AllianceInviteUserCmd.Output>
    {
        public AllianceInviteUserCmd(long userId)
        {
            Init("Alliance.InviteUser", userId);
        }

        protected override void OnOkPartial(Output output)
        {
            using(var user = AppModel.EditUser())
            {
                if(output.Invitation != null)
                {
                    user.Alliance.Membership.AddInvitation(output.Invitation);
                    user.Notifications.AllianceInviteSent();
                }
                if(output.Member != null)
                {
                    user.Alliance.Membership.AddMember(output.Member);
                }
            }
        }

        /// <summary>
        /// On a full refresh the data comes from the server, so only the notification is raised
        /// here.
        /// </summary>
        protected override void OnOkFull(Output output)
        {
            using(var user = AppModel.EditUser())
            {
                user.Notifications.AllianceInviteSent();
            }
        }

        public class Output
        {
            [JsonAttribute("i")]
            public AllianceInvitation Invitation;
            [JsonAttribute("m")]
            public AllianceMember Member;
        }
    }
}
