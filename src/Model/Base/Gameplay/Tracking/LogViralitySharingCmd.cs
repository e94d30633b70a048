/*
 * Logs an app link sharing event with the platform, form type, optional quest and app name through
 * the LogAppLinkSent command. Nothing is done with the result.
 */
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Tracking
{
    public class LogViralitySharingCmd : GameCmdNoResult<LogViralitySharingCmd.Input>
    {
        public LogViralitySharingCmd(int formType, bool buttonClicked, string appName = null, long? questId = null)
        {
            // Platforms other than iOS and Android are reported as Unknown.
            var platform = PlatformId.Unknown;

            if (AppModel.Settings.Device.DeviceType == Assets.Model.Base.Common.Settings.DeviceOSId.iOs)
            {
                platform = PlatformId.iOS;
            }
            else if (AppModel.Settings.Device.DeviceType == Assets.Model.Base.Common.Settings.DeviceOSId.Android)
            {
                platform = PlatformId.Android;
            }

            Init("LogAppLinkSent", new Input()
            {
                PlatformId = platform,
                FormType = formType,
                QuestId = questId,
                ShareAction = buttonClicked ? 0 : 1,
                ApplicationName = appName
            });
        }

        protected override void OnOk()
        {
        }

        public class Input
        {
            [Json.Json("p")]
            public PlatformId PlatformId;
            [Json.Json("f")]
            public int FormType;
            [Json.Json("qi")]
            public long? QuestId;
            [Json.Json("a")]
            public int ShareAction;
            [Json.Json("an")]
            public string ApplicationName;
        }
    }
}
