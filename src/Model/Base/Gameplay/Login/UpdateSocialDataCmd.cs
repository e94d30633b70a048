using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    /// <summary>
    /// Sends the user's full social data; nothing happens on success.
    /// </summary>
    public class UpdateSocialDataCmd : GameCmdNoResult<UpdateSocialDataCmd.Input>
    {
        public class Input
        {
            [Json("s")]
            public UserSocialData SocialData;
        }

        public UpdateSocialDataCmd(UserSocialData socialData)
        {
            Input input = new Input {SocialData = socialData};
            Init("SetUserFullSocialData", input);
        }

        protected override void OnOk()
        { }
    }
}
