/*
 * Describes the device and build as JSON, with each field under the short key in its attribute.
 * UseNewManifest is the only field with an initializer and starts as true, while the others stay
 * null or default until filled in.
 */
using Json;

namespace Assets.Model.Base.Common.Settings
{
    public class DeviceData
    {
	    [JsonAttribute("ot")]
	    public DeviceOSId DeviceType;

	    [JsonAttribute("l")]
	    public string DeviceLocale;

	    [JsonAttribute("os")]
	    public string OperatingSystem;

	    [JsonAttribute("ov")]
	    public string OsVersion;

	    [JsonAttribute("d")]
	    public string Device;

        [JsonAttribute("dn")]
        public string DeviceCodeName;

	    [JsonAttribute("t")]
	    public string PushNotificationsToken;

	    [JsonAttribute("bn")]
	    public string ApplicationClientName;

	    [JsonAttribute("bt")]
	    public string BuildTag;

	    [JsonAttribute("bv")]
	    public string BuildVersion;

	    [JsonAttribute("cv")]
	    public string AppClientVersion;

	    [JsonAttribute("mp")]
	    public string ModelAndProduct;

	    [JsonAttribute("al")]
	    public string ApiLevel;

	    [JsonAttribute("iv")]
	    public string IncrementalVersion;

	    [JsonAttribute("tc")]
	    public string TexturesCompression;

	    [JsonAttribute("an")]
	    public string AndroidId;

	    [JsonAttribute("vc")]
	    public string VersionCode;

	    [JsonAttribute("ai")]
	    public string AdvertiserIdentifier;
	    
	    [JsonAttribute("vi")]
	    public string VendorIdentifier;

		[JsonAttribute("nm")]
		public bool UseNewManifest = true;

	    public DeviceData()
	    {
	    }
    }
}
