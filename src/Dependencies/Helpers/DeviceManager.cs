/*
 * Wraps an Android-side Java helper class for device queries and handles the asynchronous delivery
 * of the Google advertising id and the install referrer. Most getters make a single static call
 * through CallMethod, while screen and hardware data come from Unity's Screen and SystemInfo.
 * Initialize must run first: it creates the receiver object whose events fill _googleAdInfo and
 * the install referrer setting, then asks the Java side to report both. Sign-in tracking shares
 * _googleAdInfo and _googleAdEarlyObtainFailed with that receiver, so the sign-in command is sent
 * either at sign-in or later, once the id arrives.
 */
namespace Assets.Dependencies.Helpers
{
	using System;
	using System.Globalization;
	using System.Reflection;

	using Assets.Dependencies.Advertising.MAT;
	using Json;
	using Logging;
	using UnityEngine;
	using Assets.Model.Base;
	using Assets.Model.Base.Gameplay;
  using Assets.Model.Base.Gameplay.Login;

	public static class DeviceManager
	{
		/// <summary>
		/// Passed to the Java side as the target object name, so it must equal the name given to
		/// the GameObject created in InitReceiver.
		/// </summary>
		public const string DeviceNotificationsReceiverName = "DeviceNotificationsReceiver";
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private const string AndroidJavaClass = "com.braredex.DeviceInfo";

		#region Fields

		/// <summary>
		/// Set when sign-in happened before the advertising id arrived; the AdvertisingInfoReceived
		/// handler then sends the tracking command itself.
		/// </summary>
		private static bool _googleAdEarlyObtainFailed = false;
		/// <summary>
		/// Null until the receiver delivers a non-empty advertising payload;
		/// RequestGoogleAdvertisingId and sign-in tracking both read it.
		/// </summary>
		private static GoogleAdvertisingInfo _googleAdInfo;

		#endregion

		#region Public Methods

		public static void Initialize()
		{
			// The receiver is created and subscribed first, so its GameObject, named
			// DeviceNotificationsReceiverName, already exists when the requests below pass that
			// name to the Java side.
			InitReceiver();
			CallMethod("GetAdvertisingInfoAsync", DeviceNotificationsReceiverName);
			CallMethod("RequestInstallInfo", DeviceNotificationsReceiverName);
		}
		#endregion

		#region Platform

		#region Get device static information

		/// <summary>
		/// Hardcoded OS name.
		/// </summary>
		/// <returns>Device OS</returns>
		public static string GetOperatingSystem()
		{
			return "Android";
		}

		/// <summary>
		/// Get device locale.
		/// <returns>2-symbol lower-case language code defined by ISO 639-1.</returns>
		/// </summary>
		public static string GetLocale()
		{
			// A raw value such as en_US goes through GetLocaleName, which turns it into the
			// two-letter code en.
			var locale = CallMethod<string>("GetLocale");
			return GetLocaleName(locale);
		}

		/// <summary>
		/// Gets the OS version.
		/// </summary>
		public static string GetOsVersion()
		{
			return CallMethod<string>("GetOsVersion");
		}

		/// <summary>
		/// Get device model.
		/// <returns>device model string</returns>
		/// </summary>
		public static string GetDevice()
		{
			// GetDevice and GetModelFullName both call the Java method GetModelFullName; the Java
			// GetDevice method is reached through GetDeviceCodeName.
			return CallMethod<string>("GetModelFullName");
		}

		public static string GetDeviceCodeName()
		{
			return CallMethod<string>("GetDevice");
		}

		public static string GetBundleName()
		{
			return CallMethod<string>("GetBundleName");
		}

		public static string GetModelFullName()
		{
			return CallMethod<string>("GetModelFullName");
		}

		/// <summary>
		/// Get Screen Width.
		/// <returns>Screen Width</returns>
		/// </summary>
		public static int GetScreenWidth()
		{
			return Screen.width;
		}

		/// <summary>
		/// Get Screen Height.
		/// <returns>Screen Height</returns>
		/// </summary>
		public static int GetScreenHeight()
		{
			return Screen.height;
		}

		public static float GetXDPI()
		{
			return CallMethod<float>("GetXDPI");
		}

		public static float GetYDPI()
		{
			return CallMethod<float>("GetYDPI");
		}

		public static string GetAndRemoveInputUrl()
		{
			return CallMethod<string>("GetInputUrl");
		}
		#endregion

		#region Get device current information
		public static bool NotificationTurnedOn()
		{
			try
			{
				// Any exception from the Java call yields true, not only one caused by the OS
				// version.
				return CallMethod<bool>("GetNotificationStatus");
			}
			catch (Exception ex)
			{
				Log.Warn("Don't available on this OS version", ex);
				return true; //default status, available on Android versions less then API 19
			}
		}

		public static NetworkState GetNetworkState()
		{
			// The integer from Java is cast to NetworkState without a range check, so a value with
			// no matching member passes through as an undefined enum value.
			return (NetworkState)CallMethod<int>("GetNetworkState");
		}

		public static int GetCoresCount()
		{
			return SystemInfo.processorCount;
		}

		public static string GetCpuName()
		{
			return SystemInfo.processorType ?? String.Empty;
		}

		public static string GetGpuName()
		{
			return SystemInfo.graphicsDeviceName ?? String.Empty;
		}

		public static int GetGpuMemory()
		{
			return SystemInfo.graphicsMemorySize;
		}

		public static int GetDeviceMemory()
		{
			return SystemInfo.systemMemorySize;
		}

		public static string GetAdvertiserId()
		{
			return String.Empty;
		}

		public static string GetVendorId()
		{
			return String.Empty;
		}

		public static string GetModelAndProduct()
		{
			return CallMethod<string>("GetModelAndProduct");
		}

		public static string GetApiLevel()
		{
			return CallMethod<string>("GetApiLevel");
		}

		public static string GetIncrementalVersion()
		{
			return CallMethod<string>("GetIncrementalVersion");
		}

		public static string GetAndroidId()
		{
			return CallMethod<string>("GetAndroidId");
		}

		/// <summary>
		/// Get Version Code.
		/// <returns>Version code</returns>
		/// </summary>
		public static string GetVersionCode()
		{
			return CallMethod<string>("GetVersionCode");
		}

		public static string RequestGoogleAdvertisingId()
		{
			// Returns null until the advertising info has arrived, so callers must handle a
			// missing id.
			if ( _googleAdInfo == null )
			{
				Log.Warn( "GoogleAdvertising: Google advertising id is not obtained up to the moment of SignIn" );

				return null;
			}

			Log.InfoFormat( "GoogleAdvertising: Google advertising id is obtained up to the moment of SignIn. {0}", _googleAdInfo.Id );

			return _googleAdInfo.Id;
		}

		public static void TrackUserSingIn( SignInDto signInDto )
		{
			Log.Info( "GoogleAdvertising: Trying to restore Android advertising id" );

			// If the ad info is already present, the tracking command is sent now; otherwise the
			// flag below defers it to the AdvertisingInfoReceived handler in InitReceiver.
			if (_googleAdInfo != null)
			{
				Log.InfoFormat("GoogleAdvertising: Android advertising id is obtained just after SingIn. {0}", _googleAdInfo.Id);
				TrackUserSingIn();
				return;
			}

			_googleAdEarlyObtainFailed = true;
			Log.Warn("GoogleAdvertising: Failed to obtain advertising id just after SignIn");
		}

		private static string GetLocaleName(string locale)
		{
			try
			{
				// Java locales use an underscore (en_US) while CultureInfo expects a hyphen
				// (en-US); TwoLetterISOLanguageName then reduces it to en.
				CultureInfo culture = new CultureInfo(locale.Replace('_', '-'));
				string localeString = culture.TwoLetterISOLanguageName;
				Log.InfoFormat("Culture name from {0} to {1}", locale, culture.TwoLetterISOLanguageName);
				return localeString;
			}
			catch (Exception)
			{
				// A null locale, or a name that CultureInfo rejects, ends up here; the fallback is
				// the full current culture name such as en-US, not the two-letter code the success
				// path returns.
				Log.InfoFormat("Culture name exeption for {0}! Return CurrentCulture locale.", locale);
				return CultureInfo.CurrentCulture.Name;
			}
		}

		#endregion

		#region private && internal methods

		private static void TrackUserSingIn()
		{
			// Strips hyphens and upper-cases the id, so a1b2-c3d4 becomes AID=A1B2C3D4, while the
			// second argument keeps the hyphens as A1B2-C3D4.
			var advertisingIdString = "AID=" + _googleAdInfo.Id.Replace( "-", null ).ToUpper();

			new TrackUserSignInCmd( advertisingIdString, _googleAdInfo.Id.ToUpper() ).Execute();
		}

		private static void InitReceiver()
		{
			_googleAdEarlyObtainFailed = false;

			GameObject receiverGameObject = new GameObject(DeviceNotificationsReceiverName);
			// DontDestroyOnLoad keeps this receiver alive across scene loads, so replies that
			// arrive after a scene change still reach the handlers.
			UnityEngine.Object.DontDestroyOnLoad(receiverGameObject);
			var receiver = receiverGameObject.AddComponent<DeviceNotificationsReceiver>();

			if (receiver != null)
			{
				receiver.AdvertisingInfoReceived += s =>
				{
					// The payload is JSON with the keys Id and isLAT, parsed into
					// GoogleAdvertisingInfo before the id and the opt-out flag are forwarded.
					_googleAdInfo = JsonMain.FromJsonStr<GoogleAdvertisingInfo>( s );

					//https://developers.google.com/mobile-ads-sdk/docs/ad-manager/third-parties/limit-apps-ad-tracking#android
					//A true value means user has opted-out of interest-based ad serving for the specific device
					HasOffersPlugin.SetAndroidAdvertisingId( _googleAdInfo.Id, _googleAdInfo.LimitAdTrackingEnabled );

					//Если GA id не смогли получиить сразу после входа, то тормозим метод на этапе получения GA id.
					//Делаем запрос на отправку здесь, в случае удачного получения
					if ( _googleAdEarlyObtainFailed )
					{
						Log.InfoFormat("GoogleAdvertising: After all atempts of previous send");
						TrackUserSingIn();
					}
				};

				receiver.InstallInfoReceived += referrerStr =>
				{
					Log.InfoFormat("Install by referred [data={0}]", referrerStr);
					// Stores the referrer string in the app settings; empty strings never get here
					// because the receiver drops them.
					AppModel.Settings.InstallReferredUrl = referrerStr;
				};
			}
		}

		private static string GetFriendlyIosName(string name)
		{
			// Maps a device identifier to a display name; several identifiers share one name, and
			// null, empty or unlisted identifiers give unknown.
			if (String.IsNullOrEmpty(name))
				return "unknown";
			switch (name)
			{
				case "AppleTV2,1": { return "Apple TV 2G"; }
				case "AppleTV3,1": { return "Apple TV 3G"; }
				case "AppleTV3,2": { return "Apple TV 3G"; }
				case "AppleTV5,3": { return "Apple TV 4G"; }
				case "iPad1,1": { return "iPad"; }
				case "iPad2,1": { return "iPad 2"; }
				case "iPad2,2": { return "iPad 2"; }
				case "iPad2,3": { return "iPad 2"; }
				case "iPad2,4": { return "iPad 2"; }
				case "iPad3,1": { return "iPad 3"; }
				case "iPad3,2": { return "iPad 3"; }
				case "iPad3,3": { return "iPad 3"; }
				case "iPad3,4": { return "iPad 4"; }
				case "iPad3,5": { return "iPad 4"; }
				case "iPad3,6": { return "iPad 4"; }
				case "iPad4,1": { return "iPad Air"; }
				case "iPad4,2": { return "iPad Air"; }
				case "iPad4,3": { return "iPad Air"; }
				case "iPad5,3": { return "iPad Air 2"; }
				case "iPad5,4": { return "iPad Air 2"; }
				case "iPad2,5": { return "iPad mini 1G"; }
				case "iPad2,6": { return "iPad mini 1G"; }
				case "iPad2,7": { return "iPad mini 1G"; }
				case "iPad4,4": { return "iPad mini 2"; }
				case "iPad4,5": { return "iPad mini 2"; }
				case "iPad4,6": { return "iPad mini 2"; }
				case "iPad4,7": { return "iPad mini 3"; }
				case "iPad4,8": { return "iPad mini 3"; }
				case "iPad4,9": { return "iPad mini 3"; }
				case "iPad5,1": { return "iPad mini 4"; }
				case "iPad5,2": { return "iPad mini 4"; }
				case "iPhone1,1": { return "iPhone"; }
				case "iPhone1,2": { return "iPhone 3G"; }
				case "iPhone2,1": { return "iPhone 3GS"; }
				case "iPhone3,1": { return "iPhone 4"; }
				case "iPhone3,2": { return "iPhone 4"; }
				case "iPhone3,3": { return "iPhone 4"; }
				case "iPhone4,1": { return "iPhone 4S"; }
				case "iPhone5,1": { return "iPhone 5"; }
				case "iPhone5,2": { return "iPhone 5"; }
				case "iPhone5,3": { return "iPhone 5c"; }
				case "iPhone5,4": { return "iPhone 5c"; }
				case "iPhone6,1": { return "iPhone 5s"; }
				case "iPhone6,2": { return "iPhone 5s"; }
				case "iPhone7,2": { return "iPhone 6"; }
				case "iPhone7,1": { return "iPhone 6 Plus"; }
				case "iPhone8,1": { return "iPhone 6s"; }
				case "iPhone8,2": { return "iPhone 6s Plus"; }
				case "iPod1,1": { return "iPod touch"; }
				case "iPod2,1": { return "iPod touch 2G"; }
				case "iPod3,1": { return "iPod touch 3G"; }
				case "iPod4,1": { return "iPod touch 4G"; }
				case "iPod5,1": { return "iPod touch 5G"; }
				case "iPod7,1": { return "iPod touch 6G"; }
				case "Watch1,1": { return "Apple Watch"; }
				case "Watch1,2": { return "Apple Watch"; }
				default: { return "unknown"; }
			}
		}

    #endregion

    #region OS specific methods

    private class GoogleAdvertisingInfo
		{
			[JsonAttribute( "Id" )]
			public string Id;

			[JsonAttribute( "isLAT" )]
			public bool LimitAdTrackingEnabled;
		}

    private static void CallMethod(string method, params object[] args)
    {
      // Each call opens and disposes its own AndroidJavaClass handle for the helper class, so no
      // Java reference is held between calls.
      using (var setClass = new AndroidJavaClass(AndroidJavaClass))
      {
        setClass.CallStatic(method, args);
      }
    }

    /// <summary>
    /// The generic form converts the Java return value to T; a Java exception surfaces here as an
    /// exception, which NotificationTurnedOn relies on catching.
    /// </summary>
    private static T CallMethod<T>(string method, params object[] args)
    {
      T result;
      using (var setClass = new AndroidJavaClass(AndroidJavaClass))
      {
        result = setClass.CallStatic<T>(method, args);
      }
      return result;
    }

    #endregion
		#endregion
	}
}
