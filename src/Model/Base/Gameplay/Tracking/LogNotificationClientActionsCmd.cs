/*
 * Reports what happened to push and local notifications on the device, together with the user's
 * notification settings, through the LogNotificationClientActionsCmd server command. Receiving
 * dates are moved to server time first. Errors only log a warning unless the command was aborted
 * on purpose.
 */
using System.Collections.Generic;
using Json;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;
using System;

namespace Assets.Model.Base.Gameplay.Tracking
{
    public class LogNotificationClientActionsCmd : GameCmdNoResult<LogNotificationClientActionsCmd.Input>
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public LogNotificationClientActionsCmd(List<PushNotificationClientAction> actions)
        {
            using (UserReadContext context = AppModel.ReadUserOrUseCurrent())
            {
                Dictionary<int, int> settings = null;
                // Local clock minus server clock. Subtracting it turns device times into server
                // times: with the device 10 seconds ahead, 12:00:10 becomes 12:00:00. The caller's
                // action objects are changed in place.
                TimeSpan timeDelta = DateTime.UtcNow - AppModel.ServerTime.UtcNow;
                foreach (var action in actions)
                {
                    action.ReceivingDate -= timeDelta;
                }
                // Settings stay null when the user has no notification data.
                if (context.RawGameData.UnityNotificationData != null)
                {
                    settings = context.RawGameData.UnityNotificationData.NotificationSettings;
                }
                const string CommandName = "UnityNotificationManager.LogNotificationClientActions";
                Init(CommandName, new Input()
                {
                    Actions = actions,
                    Settings = settings
                });
            }
            Log.InfoFormat("Tracking {0} notifications", actions.Count);
        }

        protected override void OnOk()
        {
        }

        protected override void OnError(FaultDto dto)
        {
            // Commands aborted on purpose are not logged as errors.
            if (!ExplicitlyAborted)
            {
                Log.WarnFormat("{0}: ERROR, FaultDto - {1}\n{2}/{3}", Request.Tag, Response.FaultDto.ToString(), GameServerConnectionStatus.ErrorsInRaw, GameServerConnectionStatus.MaxErrorsInRow);
            }
        }

        public class Input
        {
            [Json.Json("a")] public List<PushNotificationClientAction> Actions;
            [Json.Json("s")] public Dictionary<int, int> Settings;
        }
    }
}
