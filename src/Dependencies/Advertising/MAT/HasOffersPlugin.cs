/*
 * Wraps MATBinding tracking calls behind one static init flag. Init creates a receiver object that
 * persists across scenes, configures the binding from build settings, applies any Android
 * advertising id stored earlier and measures a session. Only after all of that does Init mark the
 * plugin ready. TrackEvent and SetUserId are dropped with a warning until then. The advertising id
 * and user level can be set at any time: the id is stored until Init, and the level is attached to
 * every later event.
 */
using System;
using Assets.Dependencies.Advertising;
using Assets.Dependencies.Build;
using Assets.Dependencies.Logging;
using UnityEngine;

namespace Assets.Dependencies.Advertising.MAT
{
    public static class HasOffersPlugin
    {
        private const string HasOffersPluginReceiverName = "MobileAppTracker";

        private static bool _isInited;
        /// <summary>
        /// Zero means no level is known, and TrackEvent then leaves the event's level unset.
        /// </summary>
        private static int _lastKnownLevel;
		/// <summary>
		/// Used only when SetAndroidAdvertisingId runs before Init, and applied by Init if not null
		/// or empty.
		/// </summary>
		private static string _androidAdvertisingId;
		private static bool _androidIsLatEnabled;

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public static void Init()
        {
            if (_isInited)
            {
                return;
            }

            // This runs outside the try, so an exception here reaches the caller instead of being
            // logged.
            InitReceiver();
            try
            {
                MATBinding.Init(BuildSettings.HasOffersAdvertiserId, BuildSettings.HasOffersConversionKey);
                MATBinding.SetPackageName(BuildSettings.BundleIdentifier);
                MATBinding.SetDelegate(true);

				if (!String.IsNullOrEmpty(_androidAdvertisingId))
				{
					MATBinding.SetGoogleAdvertisingId(_androidAdvertisingId, _androidIsLatEnabled);
				}

				MATBinding.CheckForDeferredDeeplink();
                MATBinding.MeasureSession();
                // This is set last, so an exception in any call above leaves the plugin
                // uninitialized and a later Init call repeats the whole sequence.
                _isInited = true;
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }

		public static void SetAndroidAdvertisingId(string id, bool isLATEnabled)
		{
			Log.Info("Set Android Advertising id: " + id);

			// After Init the id goes straight to the binding, with no try/catch, so exceptions
			// reach the caller.
			if (_isInited)
			{
				MATBinding.SetGoogleAdvertisingId(id, isLATEnabled);
			}
			else
			{
				// Each call before Init overwrites these, so Init applies only the last pair.
				_androidAdvertisingId = id;
				_androidIsLatEnabled = isLATEnabled;
				Log.Warn("HasOffersPlugin isn't inited. Data was saved");
			}
		}

        public static void TrackEvent(string name)
        {
            if (!_isInited)
            {
                Log.Warn("HasOffersPlugin isn't inited. Event was not tracked");
                return;
            }

            Log.Info("Track MAT event: " + name);

            try
            {
                MATEvent matEvent = new MATEvent(name);
                // For example, after SetUserLevel(5) the event carries level 5; at the default of
                // 0 the level is not assigned.
                if (_lastKnownLevel != 0)
                {
                    matEvent.level = _lastKnownLevel;
                }
                MATBinding.MeasureEvent(matEvent);
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }

        public static void SetUserId(string userId)
        {
            if (!_isInited)
            {
                Log.Warn("HasOffersPlugin isn't inited. UserId was not setted");
                return;
            }

            try
            {
                MATBinding.SetUserId(userId);
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }

        public static void SetUserLevel(int level)
        {
            // There is no init check, because the value is only stored here and read by
            // TrackEvent.
            _lastKnownLevel = level;
        }

        private static void InitReceiver()
        {
            var receiver = new GameObject(HasOffersPluginReceiverName);
            UnityEngine.Object.DontDestroyOnLoad(receiver);
            receiver.AddComponent<MATDelegate>();
            receiver.AddComponent<MATBinding>();
        }
    }
}
