/*
 * Requests the bundles manifest from the auth server, sending the app id, device data and the
 * manifest hash the caller already knows.
 */
using Assets.Dependencies.Build;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Login.Bundles;
using Assets.Model.Base.Network.AuthServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class GetManifestCmd : AuthCmd<GetManifestCmd.Input, ManifestDto>
    {
        public GetManifestCmd(string knownHash)
        {
            Input input = new Input
            {
                AppId = BuildSettings.ApplicationId,
                DeviceData = AppModel.Settings.Device,
                KnownHash = knownHash
            };

            Init("GetBundlesManifest", input);
        }

        /// <summary>
        /// Both handlers are empty, so the caller reads the result or fault from Response itself.
        /// </summary>
        protected override void OnOk()
        {
        }

        protected override void OnError(FaultDto faultDto)
        {
        }

        public class Input
        {
            [Json("a")] public int AppId;
            [Json("k")] public string KnownHash;
            [Json("d")] public DeviceData DeviceData;
        }
    }
}
