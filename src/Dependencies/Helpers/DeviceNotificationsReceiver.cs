/*
 * A component on the receiver GameObject that DeviceManager creates; each of its two public
 * methods takes a string from the native side and passes it on to the matching delegate.
 */
namespace Assets.Dependencies.Helpers
{
  using System.Reflection;

  using Logging;
  using UnityEngine;

  public class DeviceNotificationsReceiver : MonoBehaviour
  {
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public System.Action<string> AdvertisingInfoReceived;

    public System.Action<string> InstallInfoReceived;

    public void OnAdvertisingInfoReceived(string advertisindId)
    {
      Log.InfoFormat("Advertising Id received {0}", advertisindId ?? "<NULL>");

      // Null or empty values are logged and dropped, so subscribers only ever see non-empty
      // strings.
      if (!string.IsNullOrEmpty(advertisindId) && AdvertisingInfoReceived != null)
      {
        AdvertisingInfoReceived(advertisindId);
      }
    }

    public void OnInstallInfoReceived(string installInfo)
    {
      Log.InfoFormat("Install info received {0}", installInfo ?? "<NULL>");

      if (!string.IsNullOrEmpty(installInfo) && InstallInfoReceived != null)
      {
        InstallInfoReceived(installInfo);
      }
    }
  }
}
