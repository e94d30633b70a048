/*
 * Builds a DeepLinkData from a deep-link URL's query string by mapping short keys to fields. A
 * parameter that is missing or does not parse leaves its field at the default: target 0, form 0,
 * null strings and false flags.
 */
using System.Collections.Specialized;
using Assets.Dependencies.Helpers;

namespace Assets.Model.Base.Gameplay.DeepLinking
{
    public class DeepLinkData
    {
        public DeepLinkTarget Target;
        /// <summary>
        /// Номер формы, на которую нужно перейти при открытии окна
        /// </summary>
        public int FormTarget;

        public string BattleId;
        public string CurrentEmail;
        public string NewEmail;
        public bool Restart;
        public bool ClearPassword;

		/// <summary>
		/// "t" sets Target only when it parses as an int. For example, "?t=3&amp;r=1" gives Target
		/// 3 and Restart true. The "r" and "rp" flags are true for any non-empty value, even "0".
		/// </summary>
		public static DeepLinkData CreateFromUrlData(string url)
        {
            NameValueCollection urlParams = UrlProcessing.ParseQueryString(url);
            var deepLinkData = new DeepLinkData();

            string stringValue;
            stringValue = urlParams.Get("t");
            int intValue;
            if (!string.IsNullOrEmpty(stringValue) && int.TryParse(stringValue, out intValue))
            {
                deepLinkData.Target = (DeepLinkTarget)intValue;
            }

            stringValue = urlParams.Get("f");
            if (!string.IsNullOrEmpty(stringValue))
            {
                // When the text is not an int, TryParse still writes 0 into FormTarget through the
                // out argument.
                int.TryParse(stringValue, out deepLinkData.FormTarget);
            }

            deepLinkData.BattleId = urlParams.Get("b");
            deepLinkData.CurrentEmail = urlParams.Get("c");
            deepLinkData.NewEmail = urlParams.Get("e");
            deepLinkData.Restart = !string.IsNullOrEmpty(urlParams.Get("r"));
            deepLinkData.ClearPassword = !string.IsNullOrEmpty(urlParams.Get("rp"));

            return deepLinkData;
        }
    }
}
