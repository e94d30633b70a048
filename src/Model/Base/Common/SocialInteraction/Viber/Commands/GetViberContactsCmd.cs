/*
 * Viber server command get_contacts that sends the access token and parses the app address book
 * into contacts keyed by string. OnOk does nothing with the result.
 */
#region using

using System.Collections.Generic;
using Assets.Model.Base.Network.ViberServer;
using Json;

#endregion

namespace Assets.Model.Base.Common.SocialInteraction.Viber.Commands
{
    public class GetViberContactsCmd : ViberCmd<GetViberContactsCmd.Input, GetViberContactsCmd.Output>
    {
        public GetViberContactsCmd(string token)
        {
            const string method = "get_contacts";
            Init(method, new Input {Token = token});
        }

        protected override void OnOk(Output result)
        {
        }


        public class Input
        {
            [Json("token")] public string Token;
        }

        public class Output : ViberDto
        {
            [Json("AppAddressBook")] public Dictionary<string, ViberContactData> Contacts;
        }
    }
}
