/*
 * Routes an incoming URL by its scheme. The constructor registers two handlers, one for the game's
 * own scheme and one for the Viber login scheme. A game-scheme URL is parsed into DeepLinkData and
 * handed to the receivers registered for its DeepLinkTarget through AddGameReceiver. A receiver
 * added after a link was processed never sees that link, because nothing is replayed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Build;
using Assets.Dependencies.Logging;
using Assets.Dependencies.Social.Viber;

namespace Assets.Model.Base.Gameplay.DeepLinking
{
    public class DeepLinkManager
	{
		private static readonly ILog Log = LogManager.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);
		public string RawData;

		/// <summary>
		/// Keys are full scheme strings built from build settings, and Dictionary.Add in the
		/// constructor throws if both formats produce the same string.
		/// </summary>
		private readonly Dictionary<string, Action<string>> _schemeActions = new Dictionary<string, Action<string>>();
		private readonly Dictionary<int, Action<DeepLinkData>> _requestsProcessing = new Dictionary<int, Action<DeepLinkData>>();

		public DeepLinkManager ()
		{
			// Game deeplink:
			_schemeActions.Add(string.Format("pl{0}", BuildSettings.ApplicationId), ProcesssGameDeeplink);
			// Viber deeplink:
			_schemeActions.Add(string.Format("vb{0}", BuildSettings.ViberAppId), ViberPlugin.OnLoginFinished);
		}

        /// <summary>
        /// Empty input is ignored entirely. Otherwise RawData keeps the latest URL even if it fails
        /// to parse. Uri parse errors and exceptions thrown inside a handler are logged and
        /// swallowed, and the advertising launch report still runs afterwards. An unknown scheme
        /// invokes nothing.
        /// </summary>
        public void ProcessDeepLink(string url)
        {
            if (string.IsNullOrEmpty(url)) return;
            RawData = url;
            try
            {
                var uri = new Uri(url);
                Action<string> action;
                if (_schemeActions.TryGetValue(uri.Scheme, out action))
                {
                    action.Invoke(url);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            AppModel.Advertising.ReportDeeplinkLaunch();

            Log.Info ("Deeplink was processed");
        }

        /// <summary>
        /// Several receivers for one target are combined into a multicast delegate, so all of them
        /// run, in the order they were added.
        /// </summary>
        public void AddGameReceiver(DeepLinkTarget target, Action<DeepLinkData> action)
        {
            var header = (int)target;
            if (_requestsProcessing.ContainsKey(header))
            {
                _requestsProcessing[header] += action;
            }
            else
            {
                _requestsProcessing.Add(header, action);
            }
            Log.Info ("Receiver was added");
        }

        private void ProcesssGameDeeplink(string url)
        {
            DeepLinkData data = DeepLinkData.CreateFromUrlData(url);
            Action<DeepLinkData> action;
            // When no receiver is registered for data.Target the link is dropped silently. Target
            // is 0 when "t" was absent or not numeric.
            if (_requestsProcessing.TryGetValue((int)data.Target, out action))
            {
                action.Invoke(data);
            }
        }
    }
}
