/*
 * Holds the app-wide view-model managers and drives the app lifecycle. The static constructor
 * creates every manager once. Init must then supply the app view before any scene switch or
 * restart, since those use AppView, and a second Init is ignored. Start begins login, and Suspend,
 * Resume and Stop forward to AppModel. Restart stops the model and reloads the Loading scene
 * before logging in again. The CallOnNextFrame overloads queue work on the main-thread event
 * queue, and the popup helpers search the three popup layers in a fixed order.
 */
using System;
using System.Linq;

using Assets.Dependencies.Kayako;
using Assets.Dependencies.Logging;
using Assets.Dependencies.Notifications;
using Assets.Dependencies.Support;
using Assets.Model.Base;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Data;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.Model.Base.Network.HttpServer;
using Assets.Model.Base.Network.HttpServer.Caching;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Login;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;

using UnityEngine;

using IEventQueue = Assets.Model.Base.Data.IEventQueue;

namespace Assets.ViewModel.Base
{
	public static class AppViewModel
	{
		private static readonly ILog Log;


		/// <summary>
		/// Raised by Restart and RestartAndContinue before AppModel.Stop runs.
		/// </summary>
		public static event Action OnRestarting;
		public static event Action OnSceneLoaded;
		/// <summary>
		/// Raised before AppView starts switching scenes.
		/// </summary>
		public static event Action OnSceneUnloading;
		public static event Action OnMemoryWarning;


		// ViewModels
		public static readonly ConfigManager Config;
		public static readonly SupportManager Support;
		public static readonly KayakoSupportManager KayakoSupport;
		public static readonly FacebookHelper Facebook;
		public static readonly ViberHelper Viber;
		public static readonly LoginManager Login;
		public static readonly DeeplinkHelper DeepLink;
		public static readonly MainSceneManager MainScene;
		public static readonly Controls.Wizard.WizardManager Wizard;

		public static readonly LayerManager Layers;
		public static readonly FormManager Forms;
		public static readonly PopupManager Popups;
		public static readonly PopupManager Alerts;
		public static readonly PopupManager ErrorAlerts;
		public static readonly DialogManager Dialogs;
		public static readonly WaitingViewManager WaitingView;
		public static readonly PopupManager[] PopupManagers;
		public static readonly RefreshableContextQueue RefreshQueue;

		public static SceneId CurrentScene { get; private set; }
		public static IAppView AppView { get; private set; }

		static AppViewModel()
		{
			Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

			// ViewModels
			Config = new ConfigManager();
			Support = new SupportManager();
			KayakoSupport = new KayakoSupportManager();
			Facebook = new FacebookHelper();
			Viber = new ViberHelper();
			Login = new LoginManager();
			DeepLink = new DeeplinkHelper();
			MainScene = new MainSceneManager();
			Wizard = new Controls.Wizard.WizardManager();

			Layers = new LayerManager();
			// Forms takes Layers, so Layers must already be created here.
			Forms = new FormManager(Layers);
			Popups = new PopupManager(LayerId.Popups);
			Alerts = new PopupManager(LayerId.Alerts);
			ErrorAlerts = new PopupManager(LayerId.ErrorAlerts);
			Dialogs = new DialogManager();
			WaitingView = new WaitingViewManager();

			RefreshQueue = new RefreshableContextQueue();

			// Built after the three managers exist; creating it earlier would capture null
			// entries.
			PopupManagers = new[] { Popups, Alerts, ErrorAlerts };
		}


		/// <summary>
		/// Queues a on AppModel.MainThread.EventQueue under the optional tag; the overloads carry
		/// up to four arguments alongside the delegate.
		/// </summary>
		public static void CallOnNextFrame(Action a, string tag = null)
		{
			AppModel.MainThread.EventQueue.Enqueue(tag, a);
		}

		public static void CallOnNextFrame<TArg0>(Action<TArg0> a, TArg0 arg0, string tag = null)
		{
			AppModel.MainThread.EventQueue.Enqueue(tag, a, arg0);
		}

		public static void CallOnNextFrame<TArg0, TArg1>(Action<TArg0, TArg1> a, TArg0 arg0, TArg1 arg1, string tag = null)
		{
			AppModel.MainThread.EventQueue.Enqueue(tag, a, arg0, arg1);
		}

		public static void CallOnNextFrame<TArg0, TArg1, TArg2>(
			Action<TArg0, TArg1, TArg2> a, TArg0 arg0, TArg1 arg1, TArg2 arg2, string tag = null)
		{
			AppModel.MainThread.EventQueue.Enqueue(tag, a, arg0, arg1, arg2);
		}

		public static void CallOnNextFrame<TArg0, TArg1, TArg2, TArg3>(
			Action<TArg0, TArg1, TArg2, TArg3> a, TArg0 arg0, TArg1 arg1, TArg2 arg2, TArg3 arg3, string tag = null)
		{
			AppModel.MainThread.EventQueue.Enqueue(tag, a, arg0, arg1, arg2, arg3);
		}

		/// <summary>
		/// Closes the popup only if it is the one open on a layer, checking Popups, then Alerts,
		/// then ErrorAlerts; returns false if no layer shows that type.
		/// </summary>
		public static bool TryClosePopup(PopupType type)
		{
			if (Popups.OpenedPopupType != null && Popups.OpenedPopupType.Value == type)
			{
				Popups.Close(Popups.OpenedPopupType.Value);
				return true;
			}
			if (Alerts.OpenedPopupType != null && Alerts.OpenedPopupType.Value == type)
			{
				Alerts.Close(Alerts.OpenedPopupType.Value);
				return true;
			}
			if (ErrorAlerts.OpenedPopupType != null && ErrorAlerts.OpenedPopupType.Value == type)
			{
				ErrorAlerts.Close(ErrorAlerts.OpenedPopupType.Value);
				return true;
			}
			return false;
		}

		public static bool CloseOpenedPopupOnBackClick(System.Collections.Generic.IEnumerable<PopupType> exclude = null)
		{
			return TryCloseLastPopup(exclude);
		}

		/// <summary>
		/// Closes the first open popup found, checking Popups, then Alerts, then ErrorAlerts. If
		/// the open Popups entry is in exclude, it returns true without closing it or looking at
		/// the other layers. Exclude is not checked for Alerts or ErrorAlerts.
		/// </summary>
		private static bool TryCloseLastPopup(System.Collections.Generic.IEnumerable<PopupType> exclude = null)
		{
			if (Popups.OpenedPopupType != null)
			{
				if (exclude != null)
				{
					if (exclude.Contains(Popups.OpenedPopupType.Value))
					{
						return true;
					}
				}
				Popups.Close(Popups.OpenedPopupType.Value);
				return true;
			}
			if (Alerts.OpenedPopupType != null)
			{
				Alerts.Close(Alerts.OpenedPopupType.Value);
				return true;
			}
			if (ErrorAlerts.OpenedPopupType != null)
			{
				ErrorAlerts.Close(ErrorAlerts.OpenedPopupType.Value);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The culture the game shows its texts in, as the model picks it.
		/// </summary>
		public static System.Globalization.CultureInfo GetCurrentCulture()
		{
			return AppModel.GetCurrentCulture();
		}

		public static void CloseAllPopups()
		{
			for (var i = 0; i < PopupManagers.Length; ++i)
				PopupManagers[i].CloseAllPopups();
		}

		public static void Init(IAppView appView, string defaultLanguage, ForceLoginConfig forceLogin)
		{
			if (appView == null)
				throw new ArgumentNullException("appView");

			if (AppView != null)
				return;

			AppView = appView;

			Log.Info("Initializing");

			// ViewModels
			Config.Init(defaultLanguage, forceLogin);
			// AskQuestionPopupManager.Init subscribes to question events, so it runs once per app
			// through the guard above.
			ErrorPopupManager.Init();
			AskQuestionPopupManager.Init();

			Log.Info("Initialized");
		}

		public static void Start()
		{
			Log.Info("Starting");
			Login.StartLogin();
		}

		public static void Suspend()
		{
			AppModel.Suspend();
			Log.Debug("Suspended");
		}

		public static void Resume()
		{
			AppModel.Resume();
			LocalNotifications.Clear();
			Log.Debug("Resumed");
		}

		/// <summary>
		/// Reports the stop to advertising before AppModel.Stop, then clears the HTTP cache and
		/// resets the support and UI managers; unlike Restart it switches no scene.
		/// </summary>
		public static void Stop()
		{
			Log.Info("Stopping");

			AppModel.Advertising.ReportAppStop();

			AppModel.Stop();
			HttpCache.Clear();
			KayakoSupport.Reset();

			MainScene.Reset();
			WaitingView.Reset();
		}

		public static void Restart()
		{
			Log.Warn("Restarting");

			if (OnRestarting != null)
				OnRestarting();

			AppModel.Stop();
			MainScene.Reset();
			WaitingView.Reset();

			AppView.Bundles.Uninitialize();
			// Login is deferred until the Loading scene has loaded; GameLoginForRestart then
			// re-inits the localizer with null data before starting login.
			SwitchToScene(SceneId.Loading, GameLoginForRestart);
		}

		public static void RestartAndContinue()
		{
			Log.Warn("Restarting and Continue");

			if (OnRestarting != null)
				OnRestarting();

			AppModel.Stop();
			MainScene.Reset();
			WaitingView.Reset();

			// Skips the scene reload and starts login with AuthOption.ForceLogin set.
			AppModel.Auth.Option = AuthOption.ForceLogin;
			Login.StartLogin();
		}

		private static void GameLoginForRestart()
		{
			InitLocalizer();
			Login.StartLogin();
		}

		public static void SwitchToIntroScene()
		{
			// The intro switch waits 2 seconds, whereas SwitchToScene passes 0.
			SwitchToSceneWithDelay(2, SceneId.IntroLoading);
		}

		public static void SwitchToScene(SceneId sceneId, Action onLoaded = null)
		{
			SwitchToSceneWithDelay(0, sceneId, onLoaded);
		}

		public static void SwitchToSceneWithDelay(int delaySeconds, SceneId sceneId, Action onLoaded = null)
		{
			if (OnSceneUnloading != null)
				OnSceneUnloading();

			// Runs once the view has switched: frees unused assets, records CurrentScene and logs
			// analytics. It then raises OnSceneLoaded before the caller's onLoaded, so global
			// listeners already see the new CurrentScene.
			AppView.SwitchToScene(delaySeconds, sceneId, () =>
			{
				Resources.UnloadUnusedAssets();
				CurrentScene = sceneId;
				TrackScene(sceneId);

				if (OnSceneLoaded != null)
					OnSceneLoaded();

				if (onLoaded != null)
					onLoaded();
			});
		}

		public static void TrackScene(SceneId sceneId)
		{
			// Main and MainSync are not logged as screens; every other scene is logged under its
			// enum name.
			switch (sceneId)
			{
				case SceneId.Main:
				case SceneId.MainSync:
					break;
				default:
					AppModel.Analytics.LogScreen(sceneId.ToString());
					break;
			}
		}

		public static void HandleMemoryWarning()
		{
			if (OnMemoryWarning != null)
				OnMemoryWarning();

			Resources.UnloadUnusedAssets();
		}


		/// <summary>
		/// Does nothing before Init has set AppView; null data is passed on to the view unchanged.
		/// </summary>
		public static void InitLocalizer(System.Collections.Generic.Dictionary<string, string> data = null)
		{
			if (AppView != null)
			{
				AppView.InitLocalizer(data);
			}
		}
	}
}
