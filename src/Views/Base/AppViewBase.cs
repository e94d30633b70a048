/*
 * Bootstraps the app as a singleton behaviour. On awake it enables logging, binds the main thread,
 * applies settings, points the HTTP cache at Unity's temporary folder and, when localization is
 * enabled, sets up the localizer, with subclass hooks before and after. Each frame it first drains
 * the model's main-thread event queues and then the view-model refresh queue. It logs a throttled
 * warning while either of these keeps failing. OnAwaking is sealed, so subclasses can hook into
 * awake only through OnPreAwake and OnAwake.
 */
using System.Collections.Generic;
using System.Globalization;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Network.HttpServer.Caching;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Misc;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Localization;
using UnityEngine;

namespace Assets.Views.Base {
	public class AppViewBase : SingletonBehavior<AppViewBase> {
		/// <summary>
		/// Warnings begin only after WarningDelay seconds of continuous failed updates. After that
		/// they repeat at most once per WarningPeriod seconds.
		/// </summary>
		private const float WarningPeriod = 0.1f;
		private const float WarningDelay = 0.3f;

		protected static readonly ILog Log = LogManager.GetLogger( "AppView" );

		public bool IsHdModeSupported { get { return Settings.Screen.IsHdModeSupported; } }

		public bool IsHdModeSwitchable { get { return Settings.Screen.IsHdModeSwitchable; } }

		public bool IsHdModeEnabled { get { return Settings.Screen.IsHdModeEnabled; } }

		public AppSettings Settings;

		protected override bool DestroyOnLoad {
			get { return false; }
		}

		protected virtual void OnAwake() { }

		protected virtual void OnPreAwake() { }

		protected virtual void OnStart() { }

		/// <summary>
		/// OnPreAwake runs right after logging is enabled, before the main thread is bound and
		/// before settings exist. OnAwake runs last, so it can rely on settings, the cache path and
		/// the localizer.
		/// </summary>
		protected sealed override void OnAwaking() {
			LogManager.Enable();
			OnPreAwake();
			Log.Info( "Awake" );
			AppModel.MainThread.InitOnMainThread();

			Application.backgroundLoadingPriority = ThreadPriority.Low;
			// Settings assigned in the inspector are kept. Defaults are created only when none
			// were assigned.
			Settings = Settings ?? new AppSettings();
			Settings.Apply();

			Profiler.maxNumberOfSamplesPerFrame = -1;

			int frameRate = Application.targetFrameRate;
			// A target frame rate of 0 is logged as "unlimited". Any other value is printed with
			// the invariant culture.
			Log.Info( "Frame Rate: " + ( frameRate != 0 ? frameRate.ToString( CultureInfo.InvariantCulture ) : "unlimited" ) );

			HttpCache.TempFolderPath = Application.temporaryCachePath;

			// The localizer is created only when none is installed yet, so a second awake does not
			// replace an existing one.
			if ( Settings.Localization.EnableLocalization && Localizer.Instance == null ) {
				InitLocalizer();
			}

			OnAwake();
		}

		protected override void OnStarting() {
			Log.Info( "Start" );
			OnStart();
		}

		private float _waitingUserContextTime;
		private int _waitingWarnedTimes;

		protected override void OnUpdating() {
			bool success = AppModel.MainThread.TryDispatchEventQueuesOnMainThread();
			// This uses a short-circuit: the refresh queue is tried only when event dispatch
			// succeeded, and failure of either step counts as waiting.
			success = success && AppViewModel.RefreshQueue.TryRefresh();

			UpdateSyncView( success );
		}

		private void UpdateSyncView( bool success ) {
			if ( success ) {
				_waitingUserContextTime = 0;
				_waitingWarnedTimes = 0;
			} else {
				_waitingUserContextTime += Time.deltaTime;

				if ( _waitingUserContextTime >= WarningDelay ) {
					// For example, after 0.55 s of failure, (0.55 - 0.3) / 0.1 truncates to 2. A
					// warning is logged only when this count grows past the last logged one. The
					// first warning therefore appears at about 0.4 s, not 0.3 s, because a count
					// of 0 never exceeds the reset value 0.
					int timesWarned = (int) ( ( _waitingUserContextTime - WarningDelay ) / WarningPeriod );

					if ( timesWarned > _waitingWarnedTimes ) {
						_waitingWarnedTimes = timesWarned;

						Log.WarnFormat( "UI waits for UserContext too long, time = {0}", _waitingUserContextTime );
					}
				}
			}
		}

		/// <summary>
		/// This uses the device culture from the model settings, installs the new localizer
		/// globally, and then clears the model's error list. It is public, so it can be called
		/// again later with extra strings to rebuild the localizer.
		/// </summary>
		public void InitLocalizer( Dictionary<string, string> initialKeysValues = null ) {
			var currentCulture = AppModel.Settings.GetDeviceCulture();
			Log.InfoFormat( "Initializing localizer with [locale={0}]", currentCulture.Name );
			var localizer = CreateLocalizator( currentCulture, initialKeysValues );
			Localizer.Init( localizer );
			AppModel.Errors.Clear();
		}

		/// <summary>
		/// Strings are loaded for the culture's two-letter language and then appended in this
		/// order: TempLocalization.Strings first, then the optional caller keys.
		/// </summary>
		private ILocalizator CreateLocalizator( CultureInfo cultureInfo, Dictionary<string, string> initialKeys = null ) {
			var lsLocalizator = new NguiLocalizerWrapper { CurrentCulture = cultureInfo };
			lsLocalizator.Init( cultureInfo.TwoLetterISOLanguageName );
			lsLocalizator.AppendStrings( TempLocalization.Strings );

			if ( initialKeys != null ) {
				lsLocalizator.AppendStrings( initialKeys );
			}
			return lsLocalizator;
		}
	}
}
