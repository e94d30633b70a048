/*
 * Requests the bundles manifest for this application id and device, passing knownHash in the
 * request. knownHash may be null, which is what ManifestCache.GetHash returns when nothing is
 * cached.
 */
using Assets.Dependencies.Build;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Login.Bundles;
using Assets.Model.Base.Network.AuthServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Json;

namespace Assets.Model.Base.Gameplay.Login.Commands
{
    public class GetManifestCmd : AuthCmd<GetManifestCmd.Input, ManifestDto>
    {
        public GetManifestCmd(string knownHash)
        {
            var input = new Input
                        {
                            AppId = BuildSettings.ApplicationId,
                            DeviceData = AppModel.Settings.Device,
                            KnownHash = knownHash
                        };
            Init("GetBundlesManifest", input);
        }

        #region Nested types

        public class Input
        {
            [Json.Json("a")]
            public int AppId;
            [Json.Json("k")]
            public string KnownHash;
            [Json.Json("d")]
            public DeviceData DeviceData;
        }

        /// <summary>
        /// Nothing happens here on success or failure beyond what the base command does.
        /// </summary>
        protected override void OnOk()
        {
        }

        protected override void OnError(FaultDto faultDto)
        {
        }

        #endregion
    }
}
