/*
 * Network states: negatives mean an error or no connection; zero and above name the link type.
 */
namespace Assets.Dependencies.Helpers
{
	public enum NetworkState
	{
		Error = -2,
		NotConnected = -1,

		Mobile = 0,
		Wifi = 1,
		/// <summary>
		/// Values from here are implicit, counting from 2 up to MobileIa at 14; 15 is unused before
		/// Proxy.
		/// </summary>
		MobileMms,
		MobileSupl,
		MobileDun,
		MobileHipri,
		Wimax,
		Bluetooth,
		Dummy,
		Ethernet,
		MobileFota,
		MobileIms,
		MobileCbs,
		WifiP2P,
		MobileIa,
		Proxy = 16
	}
}
