/*
 * Viber server command get_profile that fetches a profile for the given token and, on success,
 * passes its id, name and photo to the Viber manager through UpdateUser.
 */
#region using

using Assets.Model.Base.Network.ViberServer;
using Json;

#endregion

namespace Assets.Model.Base.Common.SocialInteraction.Viber.Commands
{
    public class GetViberProfileCmd : ViberCmd<GetViberProfileCmd.Input, GetViberProfileCmd.Output>
    {
        public GetViberProfileCmd(string token)
        {
            const string method = "get_profile";
            Init(method, new Input {Token = token});
        }

        protected override void OnOk(Output result)
        {
            AppModel.Social.Viber.UpdateUser(result.Id, result.Name, result.Photo);
        }


        public class Input
        {
            [Json("token")] public string Token;
        }

        public class Output : ViberDto
        {
            [Json("Photo")] public string Photo;
            [Json("Name")] public string Name;
            [Json("Id")] public string Id;
        }
    }
}
