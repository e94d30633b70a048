/*
 * Acts as the application's root view object and wires platform services to the model and view
 * model. OnStart initializes storage, the model, URL handling, notifications, the view model,
 * advertising and support plugins, registers push-token callbacks, and only then starts the view
 * model one frame later. Scene switches store a single pending callback, which OnLevelWasLoaded
 * runs one frame after the load. Pausing suspends the view model and resuming either resumes it or
 * requests a restart if the pause lasted too long. Memory warnings are throttled to one handled
 * warning per thirty seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.Dependencies.Advertising.AdWords;
using Assets.Dependencies.Advertising.Adjust;
using Assets.Dependencies.Advertising.Crittercism;
using Assets.Dependencies.Advertising.MAT;
using Assets.Dependencies.Helpers;
using Assets.Dependencies.Kayako;
using Assets.Dependencies.Notifications;
using Assets.Dependencies.Storages;
using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Login.Commands;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Bundles;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Bundles;
using UnityEngine.SceneManagement;

namespace Assets.Views.Base
{
	public class AppView : AppViewBase, IAppView
	{
		public static VideoManager Video = new VideoManager();

		public const string ObjectName = "_AppView";

		/// <summary>
		/// These scene numbers are passed to SceneManager as build indices.
		/// </summary>
		public const int LoadingScene = 0;

		public const int IntroLoadingScene = 1;

		public const int MainScene = 2;

		public const int BattleScene = 3;

		[SerializeField]
		protected BundleManager _bundles;
		/// <summary>
		/// Holds at most one pending callback for the scene currently loading; cleared when the
		/// load completes.
		/// </summary>
		private Action _onSceneLoaded;
		
		private DateTime? _suspendedAt;

		/// <summary>
		/// Guards pause and quit handling so the view model is not touched before OnStart has run.
		/// </summary>
		private bool _started;

		private static readonly TimeSpan MemoryWarningTimeout = TimeSpan.FromSeconds(30);

		private DateTime _lastMemoryWarining;

		/// <summary>
		/// Set to true at the end of OnStart and exposed read-only through IsInited.
		/// </summary>
		private static readonly BoolProperty IsViewInited = new BoolProperty();


		IBundleManager IAppView.Bundles
		{
			get
			{
				return _bundles;
			}
		}

		public static BundleManager Bundles
		{
			get
			{
				var instance = Instance as AppView;
				// Returns null when the current instance is not an AppView.
				return instance != null ? instance._bundles : null;
			}
		}

		public static ReadProperty<bool> IsInited
		{
			get
			{
				return IsViewInited;
			}
		}

		public void Restart()
		{
			Start();
		}

		protected override void OnPreAwake()
		{
			AppModel.Advertising.ReportAppStart();
		}

		protected override void OnAwake()
		{
			name = ObjectName;

			Crittercism.Init(DeviceManager.GetModelFullName());
		}

		
		protected override void OnStart()
		{
			_started = true;

		    CloudStorage.Init();
			AppModel.Init();
            UrlProcessing.Init(ObjectName, OnUrlRecived);
			LocalNotifications.Init();
            
			AppViewModel.Init(this, Settings.Language, Settings.ForceLogin);

			AdWords.Init(true);
			HasOffersPlugin.Init();
			AdjustPlugin.Init();

			MobileUtility.Init();

	        AppViewModel.KayakoSupport.Init();
            AppViewModel.DeepLink.Init();

			KayakoSupportManager.CanUse = AppModel.Settings.CanUseKayako; 

			// Callbacks are added before the token is requested so the token handler is in place
			// when the token arrives.
			PushNotifications.AddRegisteredCallback(SendToServer);
			PushNotifications.AddNotificationLoadeCallback(AppModel.Analytics.TrackNotificationAtMomemt);
			PushNotifications.RegisterNotificationToken();

			IsViewInited.Set(true);

			// The view model is started through a coroutine that waits one frame, so
			// AppViewModel.Start runs after OnStart has completed.
			StartCoroutine(StartAppViewModel());
		}

		private static void SendToServer(string deviceToken)
		{
			Log.InfoFormat("Push notification token received: {0}", deviceToken);

			if (AppModel.Settings.Device != null)
			{
				// The token is always kept in device settings when they exist, but sent to the
				// server only for an authenticated user.
				AppModel.Settings.Device.PushNotificationsToken = deviceToken;
			}

			if (AppModel.Auth.IsAuthenticated)
			{
				new SetDeviceTokenAuthCmd(deviceToken).Execute();
			}
		}

        void OnLevelWasLoaded(int levelIndex)
		{
			Log.Info("OnLevelWasLoaded");

			Settings.Screen.SetMode();

			// The callback is taken and cleared before it is scheduled, so it is delivered once
			// and a new switch requested from it does not trigger the pending-callback error.
			var callback = _onSceneLoaded;
			_onSceneLoaded = null;

			if (callback != null)
			{
				StartCoroutine(ExecuteWithDelay(callback));
			}
		}

		void OnApplicationPause(bool pauseStatus)
		{
			Log.Info("OnApplicationPause: " + pauseStatus);
			
			if (!_started)
			{
				Log.Warn("OnApplicationPause: AppView has not started yet... ignoring AppViewModel updating");
				return;
			}

			if (pauseStatus)
			{
                
				AppViewModel.Suspend();
				_suspendedAt = DateTime.UtcNow;
			}
			else
			{
				if (_suspendedAt != null)
				{
					var delta = _suspendedAt != null ? (DateTime.UtcNow - _suspendedAt.Value) : (TimeSpan?)null;
					// With a 600-second limit, a 700-second pause requests a restart and skips
					// Resume, while a 300-second pause resumes normally.
					var maxlag = TimeSpan.FromSeconds(Settings.MaxNoRestartPauseSecs);

					// important to reset _suspendedAt before calling RequestRestart() to ensure no
					// call to Resume() is made afterwards and before restart (which potentially make
					// errors on login process in progress)
					_suspendedAt = null;

					Log.InfoFormat("Suspended for {0} (max without restart {1})", delta, maxlag);
					if (delta != null && delta.Value > maxlag)
					{
						AppViewModel.Login.RequestRestart();
						return;
					}
				}

				AppViewModel.Resume();
			}
		}

		void OnApplicationQuit()
		{
			Log.Info("OnApplicationQuit");
			
			// Bundles are uninitialized even when the view never started.
			_bundles.Uninitialize();
			
			if (!_started)
			{
				Log.Warn("OnApplicationQuit: AppView has not started yet... ignoring AppViewModel updating");
				return;
			}

			AppViewModel.Stop();
		}

		public void MemoryWarningRecieved(string message)
		{
			// A warning within thirty seconds of the last handled one, including exactly thirty,
			// is only logged; for example warnings at 0s, 20s and 31s handle the first and third.
			if (_lastMemoryWarining != default(DateTime) && _lastMemoryWarining.Add(MemoryWarningTimeout) >= DateTime.UtcNow)
			{
				Log.Info("MemoryWarningRecieved (not processed): " + message);
				return;
			}

			_lastMemoryWarining = DateTime.UtcNow;
			Log.Info("MemoryWarningRecieved: " + message);
			AppViewModel.HandleMemoryWarning();
		}

		public void OnUrlRecived(string fullUrl)
		{
			Log.Info("OnUrlRecived: " + fullUrl);
            AppModel.DeepLink.ProcessDeepLink(fullUrl);
		}

		public void SwitchToScene(int delaySeconds, SceneId sceneId, Action onLoaded)
		{
			// A zero delay switches in the same call; any other value waits that many seconds in a
			// coroutine first.
			if (delaySeconds == 0)
			{
				SwitchToSceneImpl(sceneId, onLoaded);
			}
			else
			{
				StartCoroutine(SwitchToSceneWithDelayImpl(delaySeconds, sceneId, onLoaded)); 
			}
		}

		private IEnumerator SwitchToSceneWithDelayImpl(int delaySeconds, SceneId sceneId, Action onLoaded)
		{
			yield return new WaitForSeconds(delaySeconds);
			SwitchToSceneImpl(sceneId, onLoaded);
		}

		private void SwitchToSceneImpl(SceneId sceneId, Action onLoaded)
		{
			Log.Info("Switching to scene: " + sceneId);

			// A new request still replaces the pending callback, so the earlier one is never
			// called.
			if (_onSceneLoaded != null)
			{
				Log.Error("Previous scene switching callback has not been called but new switching is requested");
			}

			_onSceneLoaded = onLoaded;

			switch (sceneId)
			{
				case SceneId.Loading:
					SceneManager.LoadScene(LoadingScene);
					break;

				case SceneId.IntroLoading:
					SceneManager.LoadScene(IntroLoadingScene);
					break;

				// The main and battle scenes load asynchronously, while MainSync and the loading
				// scenes load synchronously.
				case SceneId.Main:
					SceneManager.LoadSceneAsync(MainScene);
					break;

                case SceneId.MainSync:
                    SceneManager.LoadScene(MainScene);
			        break;
                case SceneId.BattleGround:
					SceneManager.LoadSceneAsync(BattleScene);
					break;

				default:
					// Scene ids without a case here are rejected.
					throw new NotSupportedException();
			}
		}

		[ContextMenu("Restart Game")]
		public void RestartViewModel()
		{
			AppViewModel.Login.RequestRestart();
		}

		private IEnumerator StartAppViewModel()
		{
			yield return null;
			AppViewModel.Start();
		}

		private IEnumerator ExecuteWithDelay(Action callback)
		{
			// A null callback ends the coroutine without waiting a frame.
			if (callback == null)
			{
				yield break;
			}

			yield return null;
			callback();
		}

		void IAppView.InitLocalizer(Dictionary<string, string> initialKeysValues)
		{
			InitLocalizer(initialKeysValues);
		}

		bool IAppView.IsHdModeSupported
		{
			get
			{
				return IsHdModeSupported;
			}
		}

		bool IAppView.IsHdModeSwitchable
		{
			get
			{
				return IsHdModeSwitchable;
			}
		}

		bool IAppView.IsHdModeEnabled
		{
			get
			{
				return IsHdModeEnabled;
			}
		}
	}
}
