/*
 * Sends the TrackUserSignIn game command with the URL parameters and client info built from the
 * device settings and the advertising id. The command returns nothing and success needs no
 * handling.
 */
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay
{
    public class TrackUserSignInCmd : GameCmd<TrackUserSignInCmd.Input, Void>
    {
        public TrackUserSignInCmd(string urlParams, string advertisingId)
        {
            Init("TrackUserSignIn", new Input { UrlParams = urlParams, ClientInfo = new ClientInfo(AppModel.Settings.Device, advertisingId)});
        }

        protected override void OnOk(Void result)
        {
        }


        /// <summary>
        /// Only UrlParams and ClientInfo are set by the constructor; DeviceType and LoginType go
        /// out with default values.
        /// </summary>
        public class Input
        {
            [Json.Json("l")]
            public string UrlParams;

            [Json.Json("d")]
            public string DeviceType;

            [Json.Json("o")]
            public MobileLoginType LoginType;

            [Json.Json("c")]
            public ClientInfo ClientInfo;
        }
    }
}
