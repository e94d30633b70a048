/*
 * Server command that invites a Viber user by id and, on success, stores the server-given time of
 * the next allowed invitation on the Viber manager.
 */
#region using

using System;
using Assets.Model.Base.Gameplay.Login.Commands;
using Json;

#endregion

namespace Assets.Model.Base.Common.SocialInteraction.Viber.Commands
{
    public class AddViberInvitation : BaseAuthExtCmd<AddViberInvitation.Input, AddViberInvitation.Output>
    {
        public AddViberInvitation(string viberId)
            : base("AddViberInvitation", true)
        {
            Init(new Input { ViberUserIdToInvite = viberId });
        }

        protected override void OnOk(Input input, Output output)
        {
            AppModel.Social.Viber.NextInvitationAvaliable = output.NextInvitationAvaliableTime;
        }

        public class Input
        {
            [Json("i")] public string ViberUserIdToInvite;
        }

        public class Output
        {
            /// <summary>
            /// OnOk copies this value as-is into AppModel.Social.Viber.NextInvitationAvaliable.
            /// </summary>
            [Json("n")] public DateTime NextInvitationAvaliableTime;
        }
    }
}
