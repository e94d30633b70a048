/*
 * Game-server command that uploads the user's full social data and expects no result; success
 * needs no local follow-up.
 */
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Login.Commands
{
    public class UpdateSocialDataCmd : GameCmdNoResult<UpdateSocialDataCmd.Input>
    {
        public UpdateSocialDataCmd(UserSocialData socialData)
        {
            var tag = "SetUserFullSocialData";
            // Wrapping the data in Input serializes it under the key "s" in the request body.
            var input = new Input
                            {
                                SocialData = socialData
                            };
            Init(tag, input);
        }
        protected override void OnOk()
        {
            
        }
        public class Input
        {
            [Json("s")]
            public UserSocialData SocialData;
        }
    }
}
