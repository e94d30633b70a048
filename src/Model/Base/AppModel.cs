using System;
using System.Collections.Generic;
using System.Globalization;

using Assets.Dependencies.Build;
using Assets.Dependencies.Helpers;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.AbTests;
using Assets.Model.Base.Common.Advertising;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Debugging;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Common.Logging;
using Assets.Model.Base.Common.Notifications;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Common.SocialInteraction;
using Assets.Model.Base.Common.StringResources;
using Assets.Model.Base.Common.Threads;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.AutoRefresh;
using Assets.Model.Base.Gameplay.Chat;
using Assets.Model.Base.Gameplay.DeepLinking;
using Assets.Model.Base.Gameplay.Locations.DynamicMines;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Normalization;
using Assets.Model.Base.Gameplay.Payments;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.GameServer.Managers;

namespace Assets.Model.Base
{
	/// <summary>
	/// Static hub of the model: the static constructor creates the managers, Init prepares the
	/// device and server settings once, InitUser and Start begin a signed-in session and Stop ends
	/// it. The user state is reached only through the read and edit contexts handed out here.
	/// While the session runs, a timer thread normalizes the user and sends the periodic refresh.
	/// </summary>
	public static class AppModel
	{
		private static readonly ILog Log;

		/// <summary>
		/// How often the running model brings the user up to the present.
		/// </summary>
		private const int NormalizationPeriodMs = 1000;

		private static volatile bool _isActive;
		private static volatile UserWrapper _user;
		private static long _userId;

		private static System.Threading.Timer _timer;
		private static volatile bool _refreshing;
		private static DateTime _nextRefreshTime;

		// Created first: logging leaves breadcrumbs through Advertising and checks MainThread.
		public static readonly MainThreadManager MainThread;
		public static readonly AdvertisingManager Advertising;

		public static readonly SettingsManager Settings;
		public static readonly ServerTimeManager ServerTime;
		public static readonly ErrorManager Errors;
		public static readonly AuthManager Auth;
		public static readonly SocialManager Social;
		public static readonly RatingManager Ratings;
		public static readonly LocalNotificationsManager LocalNotifications;
		public static readonly PaymentsManager Payments;
		public static readonly AnalyticsManager Analytics;
		public static readonly LogServiceManager LogService;
		public static readonly DynamicMinesManager DynamicMines;
		public static readonly DebugManager Debug;
		public static readonly DeepLinkManager DeepLink;
		public static readonly AbTestManager AbTest;
		public static readonly MapManager Map;
		public static readonly StringResorcesManager StringResorces;
		public static readonly UserNoteManager UserNotes;
		public static readonly AllianceNoteManager AllianceNotes;
		public static readonly LocationNoteManager LocationNotes;
		public static readonly RequestResponseManager ServerRequestResponse;
		public static readonly AllianceRequestResponseManager ServerAllianceRequestResponse;
		public static readonly ChatManager Chat;

		static AppModel()
		{
			Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

			MainThread = new MainThreadManager();
			Advertising = new AdvertisingManager();

			Settings = new SettingsManager();
			ServerTime = new ServerTimeManager();
			Errors = new ErrorManager();
			Auth = new AuthManager();
			Social = new SocialManager();
			Ratings = new RatingManager();
			LocalNotifications = new LocalNotificationsManager();
			Payments = new PaymentsManager();
			Analytics = new AnalyticsManager();
			LogService = new LogServiceManager();
			DynamicMines = new DynamicMinesManager();
			Debug = new DebugManager();
			DeepLink = new DeepLinkManager();
			AbTest = new AbTestManager();
			Map = new MapManager();
			StringResorces = new StringResorcesManager();
			UserNotes = new UserNoteManager();
			AllianceNotes = new AllianceNoteManager();
			LocationNotes = new LocationNoteManager();
			ServerRequestResponse = new RequestResponseManager();
			ServerAllianceRequestResponse = new AllianceRequestResponseManager();
			Chat = new ChatManager();

			// No user edit command runs yet.
			BackgroundGameCmdAllowed = true;
		}


		/// <summary>
		/// True from Start (after the sign-in data is applied) until Stop.
		/// </summary>
		public static bool IsActive
		{
			get { return _isActive; }
		}

		/// <summary>
		/// Id of the user given to InitUser; 0 before the first sign-in.
		/// </summary>
		public static long UserId
		{
			get { return System.Threading.Interlocked.Read(ref _userId); }
		}

		/// <summary>
		/// Cleared while a user edit command is running, so background game commands wait.
		/// </summary>
		public static bool BackgroundGameCmdAllowed { get; set; }


		/// <summary>
		/// Called once from AppView.OnStart on the main thread: reads the build and device data,
		/// points the settings at the auth server of the build and a game server in the device's
		/// language and reads the profanity word lists from the resources, then loads the saved log and
		/// sign-in state and starts the social services.
		/// </summary>
		public static void Init()
		{
			Log.Info("Initializing");

			SvnRev.Initialize();
			BuildInfo.Initialize();
			DeviceManager.Initialize();

			Settings.AppBundleName = DeviceManager.GetBundleName();
			Settings.Device = CreateDeviceData();
			Settings.AuthServer = new AuthServerSettings(BuildSettings.AuthSettings.Url);
			Settings.GameServer = new GameServerSettings(BuildSettings.ClientVersion, Settings.GetDeviceCulture().Name);
			StringResorces.SetProfanityWordsFromJson(UnityEngine.Resources.Load<UnityEngine.TextAsset>("StringResources/ProfanityWords").text);
			StringResorces.SetProfanityWordStartsFromJson(UnityEngine.Resources.Load<UnityEngine.TextAsset>("StringResources/ProfanityWordStarts").text);
			StringResorces.SetProfanityWordPartsFromJson(UnityEngine.Resources.Load<UnityEngine.TextAsset>("StringResources/ProfanityWordParts").text);
			StringResorces.SetErrorCodesFromJson(UnityEngine.Resources.Load<UnityEngine.TextAsset>("StringResources/ErrorCodes").text);

			LogService.Initialize();
			Auth.Initialize();
			Social.Init();

			Log.Info("Initialized");
		}

		private static DeviceData CreateDeviceData()
		{
			var operatingSystem = DeviceManager.GetOperatingSystem();
			return new DeviceData
			{
				DeviceType = operatingSystem == "Android" ? DeviceOSId.Android
					: operatingSystem == "iOS" ? DeviceOSId.iOs : DeviceOSId.None,
				DeviceLocale = DeviceManager.GetLocale(),
				OperatingSystem = operatingSystem,
				OsVersion = DeviceManager.GetOsVersion(),
				Device = DeviceManager.GetDevice(),
				DeviceCodeName = DeviceManager.GetDeviceCodeName(),
				ApplicationClientName = BuildSettings.BundleIdentifier,
				BuildTag = BuildInfo.BuildTag,
				BuildVersion = BuildSettings.BundleVersion,
				AppClientVersion = BuildSettings.ClientVersion,
				ModelAndProduct = DeviceManager.GetModelAndProduct(),
				ApiLevel = DeviceManager.GetApiLevel(),
				IncrementalVersion = DeviceManager.GetIncrementalVersion(),
				TexturesCompression = BuildInfo.TextureCompressionType,
				AndroidId = DeviceManager.GetAndroidId(),
				VersionCode = DeviceManager.GetVersionCode(),
				AdvertiserIdentifier = DeviceManager.GetAdvertiserId(),
				VendorIdentifier = DeviceManager.GetVendorId()
			};
		}

		/// <summary>
		/// Takes the signed-in user from SignIn, with the game ids of the player's social friends
		/// that SignIn found; the model is not active until Start.
		/// </summary>
		public static void InitUser(User user, List<long> friendIds)
		{
			if (user == null)
				throw new ArgumentNullException("user");

			Log.InfoFormat("Init user [Id={0}]", user.Id);
			var knownUsers = user.GameData != null ? user.GameData.KnownUsersData : null;
			if (knownUsers != null && friendIds != null)
			{
				knownUsers.FriendUserIds = friendIds;
			}
			_user = new UserWrapper(user);
			System.Threading.Interlocked.Exchange(ref _userId, user.Id);
		}

		public static void Start()
		{
			if (_user == null)
				throw new InvalidOperationException("AppModel cannot start before InitUser");

			_isActive = true;
			_refreshing = false;
			_nextRefreshTime = DateTime.MinValue;
			_timer = new System.Threading.Timer(Update, null, 0, NormalizationPeriodMs);
			Log.Info("Started");
		}

		/// <summary>
		/// The model's running loop, on a timer thread from Start to Stop: normalizes the user to
		/// the present (limits, finished timers, workers) and loads or refreshes its alliance
		/// (AllianceWrapper.RefreshAlliance) and its quests (QuestWrapper.Refresh), then, when the sign-in enabled it, sends
		/// the refresh once its period (UserRefreshTimeoutSec) has passed since the last one went,
		/// unless one is still running or a user edit command is (BackgroundGameCmdAllowed).
		/// </summary>
		private static void Update(object state)
		{
			if (!_isActive)
				return;
			try
			{
				using (var user = EditUser())
				{
					Normalizer.Normalize(user);
					// Loads the alliance the user has joined (or drops the one left); AllianceWrapper
					// keeps its own timeouts.
					user.Alliance.RefreshAlliance();
					if (BackgroundGameCmdAllowed) user.Quests.Refresh();
				}

				if (Settings.GameServer.AutoRefreshEnabled && BackgroundGameCmdAllowed && !_refreshing && DateTime.UtcNow >= _nextRefreshTime)
				{
					_refreshing = true;
					_nextRefreshTime = DateTime.UtcNow.AddSeconds(Settings.GameServer.UserRefreshTimeoutSec);
					new AutoRefreshCmd()
						.IfFinished(() => _refreshing = false)
						.Execute();
				}
			}
			catch (Exception e)
			{
				Log.Error("Update", e);
			}
		}

		/// <summary>
		/// Ends the session; may be called again when already stopped. The per-user caches are
		/// emptied so the next sign-in starts from clean notes, ratings, map and chat.
		/// </summary>
		public static void Stop()
		{
			Log.Info("Stopping");

			_isActive = false;
			if (_timer != null)
			{
				_timer.Dispose();
				_timer = null;
			}
			MainThread.UserEventQueue.Reset();

			UserNotes.Clear();
			AllianceNotes.Clear();
			LocationNotes.Clear();
			Ratings.Clear();
			Map.Clear();
			Chat.Clear();
			Social.Clear();
			Errors.Clear();

			Log.Info("Stopped");
		}

		/// <summary>
		/// The app goes to the background and may be killed there, so the settings are saved.
		/// </summary>
		public static void Suspend()
		{
			Settings.Local.Save();
			Settings.Cloud.Save();
			Log.Info("Suspended");
		}

		/// <summary>
		/// Back from the background: the user state may be stale, so the next game request asks
		/// for a full refresh and the refresh goes at once; logs written to the temp file meanwhile
		/// are moved to the log (during a send, once that send is released).
		/// </summary>
		public static void Resume()
		{
			if (IsActive)
			{
				ServerRequestResponse.SetFullRefresh();
				_nextRefreshTime = DateTime.MinValue;
				LogService.FlushLogs();
			}
			Log.Info("Resumed");
		}


		public static CultureInfo GetCurrentCulture()
		{
			return Settings.GetDeviceCulture();
		}

		public static Language GetCurrentLanguage()
		{
			return LanguageHelper.GetLanguage(GetCurrentCulture().Name);
		}


		#region User contexts

		/// <summary>
		/// Opens a read context, nested in the one this thread already has open if any (the
		/// callers read or edit the user inside a refresh or a read of their own).
		/// </summary>
		public static UserReadContext ReadUser()
		{
			return new UserReadContext(GetUser(), true);
		}

		/// <summary>
		/// Opens a read context, nested in the one this thread already has open if any.
		/// </summary>
		public static UserReadContext ReadUserOrUseCurrent()
		{
			return new UserReadContext(GetUser(), true);
		}

		/// <summary>
		/// Null when another thread holds the user at the moment (the context does not wait).
		/// </summary>
		public static UserReadContext TryReadUser()
		{
			var user = GetUser();
			try
			{
				return new UserReadContext(user, false, true);
			}
			catch (InvalidOperationException)
			{
				return null;
			}
		}

		/// <summary>
		/// Opens an edit context, nested in the one this thread already has open if any.
		/// </summary>
		public static UserEditContext EditUser()
		{
			return new UserEditContext(GetUser(), true);
		}

		/// <summary>
		/// Opens an edit context, nested in the one this thread already has open if any.
		/// </summary>
		public static UserEditContext EditUserOrUseCurrent()
		{
			return new UserEditContext(GetUser(), true);
		}

		private static UserWrapper GetUser()
		{
			var user = _user;
			if (user == null)
				throw new InvalidOperationException("User is not initialized");
			return user;
		}

		#endregion
	}
}
