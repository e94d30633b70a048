// Stands in for the Adjust SDK (com.adjust.sdk.Adjust, AdjustEvent): events are dropped, nothing
// is sent anywhere.
using UnityEngine;

namespace com.adjust.sdk
{
    /// <summary>
    /// The component AdjustPlugin puts on its receiver object.
    /// </summary>
    public class Adjust : MonoBehaviour
    {
        public static void trackEvent(AdjustEvent adjustEvent)
        {
        }
    }

    public class AdjustEvent
    {
        public AdjustEvent(string eventToken)
        {
            EventToken = eventToken;
        }

        public string EventToken { get; private set; }
    }
}
