/*
 * Tracker command that sends the device's Google advertising id; the reply says whether this is a
 * Viber user, and OnOk does nothing with it.
 */
#region using

using Assets.Dependencies.Helpers;
using Assets.Model.Base.Network.TrackerServer;
using Json;

#endregion

namespace Assets.Model.Base.Common.SocialInteraction.Viber.Commands
{
    public class CheckViberCmd : TrackerCmd<CheckViberCmd.Output>
    {
        public CheckViberCmd()
        {
            var request = Init();
            request.Aid = DeviceManager.RequestGoogleAdvertisingId();
        }

        protected override void OnOk()
        {
        }

        public class Output
        {
            [Json("v")] public bool IsViberUser;
            [Json("s")] public bool State;
        }
    }
}
