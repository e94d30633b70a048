// Stands in for the Chartboost SDK's Chartboost (the rest of the SDK beside CBImpressionError is not
// in the project): no ads are fetched or shown.
namespace ChartboostSDK
{
    public class Chartboost
    {
        /// <summary>
        /// Does nothing: there is no ad service to receive events from.
        /// </summary>
        public static void CreateReceiver()
        {
        }
    }
}
