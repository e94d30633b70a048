/*
 * Viber server command on_active_user that reports the current Viber user as active for this app,
 * sending the access token, Viber user id and app id.
 */
#region using

using System.Reflection;
using Assets.Dependencies.Build;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Network.ViberServer;
using Json;

#endregion

namespace Assets.Model.Base.Common.SocialInteraction.Viber.Commands
{
    public class ViberOnActiveUserCmd : ViberCmd<ViberOnActiveUserCmd.Input, ViberDto>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ViberOnActiveUserCmd()
        {
            int appId;
            // ViberAppId is a string in build settings but must be sent as an int. If it does not
            // parse, the error is logged and Init is skipped, so no input is set.
            if (!int.TryParse(BuildSettings.ViberAppId, out appId))
            {
                Log.ErrorFormat("ViberOnActiveUserCmd. Wrong App id: {0}, app id must be convertable to int.",
                    BuildSettings.ViberAppId);
                return;
            }
            const string method = "on_active_user";
            Init(method, new Input
            {
                Token = AppModel.Social.Viber.AcessToken,
                UserId = AppModel.Social.Viber.ViberUserId,
                AppId = appId
            });
        }


        protected override void OnOk(ViberDto result)
        {
        }


        public class Input
        {
            [Json("token")] public string Token;
            [Json("user_id")] public string UserId;
            [Json("app_id")] public int AppId;
        }
    }
}
