/*
 * Auth-server command that sends the incognito flag and, on success, copies it into the stored
 * social user data.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Login.Commands
{
    public class SetAllowShowProfileCmd : BaseAuthExtCmd<SetAllowShowProfileCmd.Input, Network.GameServer.Void>
    {
        public SetAllowShowProfileCmd(bool incognitoMode) : base("SetAllowShowProfileExt", true)
        {
            Init(new Input{IncognitoMode = incognitoMode});
        }

        /// <summary>
        /// The local setting changes only after the server confirms, and it uses the value that was
        /// sent.
        /// </summary>
        protected override void OnOk(Input input, Network.GameServer.Void output)
        {
            AppModel.Settings.SocialUser.Data.IncognitoMode = input.IncognitoMode;
        }

        public class Input
        {
            [Json("a")]
            public bool IncognitoMode;
        }
    }
}
