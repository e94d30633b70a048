using Json;

namespace Assets.Model.Base.Gameplay.Login.Bundles
{

    /// <summary>
    /// Short json keys map the manifest as sent by the server.
    /// </summary>
    public class ManifestDto
    {
        [JsonAttribute("d")]
        public UnityManifestDeviceInfo DeviceSpecificInfo;
        [JsonAttribute("m")]
        public string ManifestSerialized;
        [JsonAttribute("h")]
        public string ManifestHash;
    }

    public class UnityManifestDeviceInfo
    {
        [JsonAttribute("s")]
        public string Suffix;
    }
}
