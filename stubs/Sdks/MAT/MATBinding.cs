// Stands in for the MAT (HasOffers) tracking SDK's MATBinding, MATDelegate and MATEvent (the rest of
// the plug-in is in src/Dependencies/Advertising/MAT): sessions and events are dropped, nothing is
// sent anywhere.
using UnityEngine;

namespace Assets.Dependencies.Advertising.MAT
{
    public class MATBinding : MonoBehaviour
    {
        public static void Init(string advertiserId, string conversionKey)
        {
        }

        public static void SetPackageName(string packageName)
        {
        }

        public static void SetDelegate(bool enable)
        {
        }

        public static void SetGoogleAdvertisingId(string advertisingId, bool isLATEnabled)
        {
        }

        public static void SetUserId(string userId)
        {
        }

        public static void CheckForDeferredDeeplink()
        {
        }

        public static void MeasureSession()
        {
        }

        public static void MeasureEvent(MATEvent matEvent)
        {
        }
    }

    /// <summary>
    /// The component that would receive the SDK's answers; none come.
    /// </summary>
    public class MATDelegate : MonoBehaviour
    {
    }

    public class MATEvent
    {
        public string name;
        public int level;

        public MATEvent(string name)
        {
            this.name = name;
        }
    }
}
