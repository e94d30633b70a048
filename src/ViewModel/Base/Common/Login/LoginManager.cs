namespace Assets.ViewModel.Base.Common.Login
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Threading;
    using Assets.Dependencies.Build;
    using Assets.Dependencies.Helpers;
    using Assets.Dependencies.Kayako;
    using Assets.Dependencies.Kayako.Commands;
    using Assets.Dependencies.Logging;
    using Assets.Model.Base;
    using Assets.Model.Base.Common;
    using Assets.Model.Base.Common.Errors;
    using Assets.Model.Base.Common.Events;
    using Assets.Model.Base.Common.Localization;
    using Assets.Model.Base.Common.Settings;
    using Assets.Model.Base.Common.SocialInteraction.Viber.Commands;
    using Assets.Model.Base.Gameplay;
    using Assets.Model.Base.Gameplay.Alliances.Data;
    using Assets.Model.Base.Gameplay.IntroScreen;
    using Assets.Model.Base.Gameplay.Invitation;
    using Assets.Model.Base.Gameplay.Login;
    using Assets.Model.Base.Gameplay.Login.Bundles;
    using Assets.Model.Base.Gameplay.Login.Cache;
    using Assets.Model.Base.Gameplay.Login.Commands;
    using AuthenticateCmd = Assets.Model.Base.Gameplay.Login.Commands.AuthenticateCmd;
    using ComplexCmd = Assets.Model.Base.Gameplay.Login.Commands.ComplexCmd;
    using GetManifestCmd = Assets.Model.Base.Gameplay.Login.Commands.GetManifestCmd;
    using PostSignInCmd = Assets.Model.Base.Gameplay.Login.Commands.PostSignInCmd;
    using SetDeviceTokenAuthCmd = Assets.Model.Base.Gameplay.Login.Commands.SetDeviceTokenAuthCmd;
    using SignInCmd = Assets.Model.Base.Gameplay.Login.Commands.SignInCmd;
    using Assets.Model.Base.Gameplay.Logging;
    using Assets.Model.Base.Gameplay.Messages.Data;
    using Assets.Model.Base.Gameplay.Ratings;
    using Assets.Model.Base.Gameplay.Static;
    using Assets.Model.Base.Gameplay.Users.Data;
    using Assets.Model.Base.Gameplay.Users.Notes;
    using Assets.Model.Base.Gameplay.Vip;
    using Assets.Model.Base.Network.AuthServer;
    using Assets.Model.Base.Network.GameServer;
    using Assets.Model.Base.Network.GameServer.Dto;
    using Assets.Model.Base.Network.GameServer.Utils;
    using Assets.Model.Base.Network.TrackerServer;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Common.Navigation;
    using Assets.ViewModel.Base.Popups;
    using Json;
    using JetBrains.Annotations;
    using UnityEngine;

    /// <summary>
    /// Runs the login flow as a chain of steps inside a ComplexCmd. Each step gets an onFinish
    /// callback; passing null moves the chain on, and passing an exception ends it. The callback is
    /// kept in a field so that a retry from an error dialog can restart the same step with the same
    /// continuation.
    /// </summary>
    public class LoginManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Action<Exception> _onFinishLoadManifest;
        private Action<Exception> _onFinishLoadRequiredBundled;
        private Action<Exception> _onFinishAuth;

        private string _socialInviterId;
        private SocialInvitationNetworkId _socialInvitationNetworkId;
        private Action<Exception> _onFinishSignin;

        private Action<Exception> _onFinishPrepareToFinishLogic;

        private Action<Exception> _onFinishWelcomeScreenData;

        private Action<Exception> _onFinishViber;

        /// <summary>
        /// Static, so it is shared by every LoginManager instance. It holds the instance that won
        /// the CompareExchange in StartAuth or ContinueAuth, and non-null means an auth chain is
        /// running. Clear resets it to null.
        /// </summary>
        private static object _startedLogin;

        [NotNull]
        private StaticDataCache _staticDataCache;

        [NotNull]
        private ManifestCache _manifestCache;

        /// <summary>
        /// Volatile because RequestRestart and ContinueLogin read it to decide whether a chain is
        /// running. It is null whenever no chain is running, since every finish path sets it back
        /// to null.
        /// </summary>
        private volatile ComplexCmd _currentCmd;

        #region LoadManifest

        /// <summary>
        /// Gets the content manifest, using the manifest cache's hash as the known version. A
        /// response without a serialized manifest means the cached copy is used. A response with
        /// one replaces the cache.
        /// </summary>
        private void LoadManifest(Action<Exception> onFinish)
        {
            _onFinishLoadManifest = onFinish;

            var cmd = new GetManifestCmd(_manifestCache.GetHash());
            cmd
                .IfOk(c =>
                    {
                        try
                        {
                            // A missing Dto is routed to the same error dialog as a failed
                            // request, so the user can still retry.
                            if(cmd.Response.Dto == null)
                            {
                                OnLoadManifestFailed(c, new CreatedWithStacktraceException("Manifest nof found"));
                                return;
                            }

                            var manifestFromResponse = cmd.Response.Dto.ManifestSerialized;
                            Manifest manifest;

                            if(manifestFromResponse == null)
                            {
                                // A null ManifestSerialized means the cache is used as is. If the
                                // cache turns out to be empty or unreadable, the resulting
                                // exception falls to the catch below and surfaces as a retryable
                                // error.
                                var cachedManifest = _manifestCache.Load();
                                manifest = cachedManifest.GetVersion(AppModel.Settings.Device.AppClientVersion);
                            }
                            else
                            {
                                var versionedManifest = JsonMain.FromJsonStr<VersionedManifest>(manifestFromResponse, false);
                                _manifestCache.Save(cmd.Response.Dto.ManifestHash, versionedManifest);
                                manifest = versionedManifest.GetVersion(AppModel.Settings.Device.AppClientVersion);
                            }                            

                            // DeviceSpecificInfo is read without a null check, so a response
                            // without it throws into the catch.
                            manifest.UrlSuffix = cmd.Response.Dto.DeviceSpecificInfo.Suffix;
                            // When required bundles are not needed on first login, they are moved
                            // to the front of the optional list, and the required list is left
                            // empty. For example, required [A,B] with optional [C] becomes
                            // required [] with optional [A,B,C]. The required-loading step then
                            // has nothing to wait for.
                            if(!manifest.UseRequiredOnFirstLogin)
                            {
                                manifest.OptionalBundles.InsertRange(0, manifest.RequiredBundles);
                                manifest.RequiredBundles.Clear(); 
                            }

                            // Bundles.Initialize reads the manifest from settings, so the settings
                            // must be assigned first.
                            AppModel.Settings.Bundles = new BundleSettings {Manifest = manifest};
                            AppViewModel.AppView.Bundles.Initialize();

                            _onFinishLoadManifest(null);
                        }
                        catch(Exception ex)
                        {
                            Log.Error("Error on LoadManifest result processing: " + ex, ex);
                            OnLoadManifestFailed(c, ex);
                        }
                    })
                .IfError(c => OnLoadManifestFailed(c, null))
                .Execute();
        }

        /// <summary>
        /// Shows a Retry/Support dialog for a manifest failure. If ex is null, the fault comes from
        /// the server response. Otherwise it is built from the local exception.
        /// </summary>
        private void OnLoadManifestFailed([NotNull] IAuthCmd cmd, [CanBeNull] Exception ex)
        {
            try
            {
                LoginConnectionStatus.OnError();

                var dto = ex == null ? cmd.Response.FaultDto : new FaultDto(ex);

                var globalEvent = new GlobalEventAuthCmdError();
                globalEvent.Tag = cmd.Tag;
                globalEvent.FaultDto = dto;
                globalEvent.Message = AppModel.Errors.GetMessage(dto, ErrorSource.Auth);
                globalEvent.Buttons = ErrorDialogResult.Retry | ErrorDialogResult.Support;
                globalEvent.NativePopup = AppModel.Errors.NeedNativePopup(dto, ErrorSource.Auth);

                globalEvent.ResultProcessingAction = r =>
                    {
                        switch(r)
                        {
                            case ErrorDialogResult.Retry:
                                // Retry calls LoadManifest again with the stored callback, so the
                                // surrounding chain resumes at this same step.
                                LoadManifest(_onFinishLoadManifest);
                                break;
                            case ErrorDialogResult.Support:
                                // Support fails the step first, which ends the chain, and then
                                // opens the support form. If support cannot be used, a restart
                                // goes back to the login choice with interaction required.
                                _onFinishLoadManifest(new CreatedWithStacktraceException("Interaction required (DialogResult:Support)"));
                                AppViewModel.KayakoSupport.OpenSupportForm();
                                if (!KayakoSupportManager.CanUse)
                                {
                                    AppModel.Auth.Option = AuthOption.InteractionRequired;
                                    RequestRestart();
                                }
                                break;
                        }
                    };

                globalEvent.TimeoutMs = LoginConnectionStatus.GetTimeout();

                StaticEvent.DispatchEnqueue(globalEvent);
            }
            catch(Exception ex2)
            {
                Log.Error("Critical error on LoadManifest error handling: " + ex2, ex2);
                AppViewModel.Dialogs.OpenNativeMessageBox("Login", "Critical error on LoadManifest:\r\n" + ex2.Message + (ex != null ? "\r\n" + ex.Message : string.Empty));
            }
        }

        #endregion

        #region LoadRequiredBundles

        /// <summary>
        /// Subscribes before calling Load so that a synchronous completion still reaches the
        /// handlers. Each handler unsubscribes itself, so it runs at most once per call.
        /// </summary>
        private void LoadRequiredBundles(Action<Exception> onFinish)
        {
            _onFinishLoadRequiredBundled = onFinish;

            AppViewModel.AppView.Bundles.RequiredDownloadingStarted += RequiredDownloadingStarted;
            AppViewModel.AppView.Bundles.RequiredLoaded += BundlesLoaded;

            AppViewModel.AppView.Bundles.Load(GlobalEventGameLoadingProgress.BundlesLoading);
        }
        
        /// <summary>
        /// Logs the start of the required-bundle download once, with the current credentials id
        /// when a user with credentials exists, and null otherwise.
        /// </summary>
        private void RequiredDownloadingStarted([CanBeNull] Exception e)
        {
            AppViewModel.AppView.Bundles.RequiredDownloadingStarted -= RequiredDownloadingStarted;

            var user = AppModel.Auth.GetCurrent();
            long? credentialsId = user != null && user.Credentials != null ? (long?)user.Credentials.Id : null;
            new LogRequiredBunldesDownloadCmd(credentialsId).Execute();
        }

        private void BundlesLoaded([CanBeNull] Exception ex)
        {
            AppViewModel.AppView.Bundles.RequiredLoaded -= BundlesLoaded;

            if(ex == null)
                _onFinishLoadRequiredBundled(null);
            else
                ShowBundlesLoadedError(ex, () =>
                    {
                        AppModel.Stop();
                        LoadRequiredBundles(_onFinishLoadRequiredBundled);
                    });
        }

        /// <summary>
        /// Shows the bundle failure dialog. Its buttons are Relogin and Support, and Retry is
        /// handled the same as Relogin. The native popup is always off here.
        /// </summary>
        private void ShowBundlesLoadedError([NotNull] Exception ex, [NotNull] Action retryAction)
        {
            try
            {
                LoginConnectionStatus.OnError();

                var globalEvent = new GlobalEventAuthCmdError
                    {
                        Message = GetErrorMessage(ex),
                        Buttons = ErrorDialogResult.Relogin | ErrorDialogResult.Support,
                        NativePopup = false,
                        ResultProcessingAction = r =>
                        {
                            switch(r)
                            {
                                case ErrorDialogResult.Retry:
                                case ErrorDialogResult.Relogin:
                                    retryAction();
                                    break;
                                case ErrorDialogResult.Support:
                                    _onFinishLoadRequiredBundled(new CreatedWithStacktraceException("Interaction required (DialogResult:Support)"));
                                    AppViewModel.KayakoSupport.OpenSupportForm();
                                    if (!KayakoSupportManager.CanUse)
                                    {
                                        AppModel.Auth.Option = AuthOption.InteractionRequired;
                                        RequestRestart();
                                    }
                                    break;
                            }
                        },
                        TimeoutMs = LoginConnectionStatus.GetTimeout()
                    };

                StaticEvent.DispatchEnqueue(globalEvent);
            }
            catch(Exception ex2)
            {
                Log.Error("Critical error on LoadRequiredBundles error handling: " + ex2, ex2);
                AppViewModel.Dialogs.OpenNativeMessageBox("Login", "Critical error on LoadRequiredBundles:\r\n" + ex2.Message + "\r\n" + ex.Message);
            }
        }

        private CmdErrorMessage GetErrorMessage([NotNull] Exception ex)
        {
            var message = new CmdErrorMessage();
            message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-requiredBundlesError");
            message.Caption = Localizer.Instance.Localize("model-logic-errorManager-errorDuringSingIn-caption");
            // string.Format with no arguments just returns the "[BundleManager] " prefix
            // unchanged.
            message.ExceptionMessage = string.Format("[BundleManager] ", new object[0]) + ex.Message + Environment.NewLine + GetUserInfo();

            return message;
        }

        /// <summary>
        /// Prefers server time once the model is active, and the suffix states which clock was
        /// used. Example output is "2000-01-01 12:00:00 UTC (client)" followed by the settings
        /// summary.
        /// </summary>
        protected static string GetUserInfo()
        {
            DateTime dateTime;
            string suffix;
            if(AppModel.IsActive)
            {
                dateTime = AppModel.ServerTime.UtcNow;
                suffix = " UTC (server)\n";
            }
            else
            {
                dateTime = DateTime.UtcNow;
                suffix = " UTC (client)\n";
            }

            return dateTime.ToString("yyyy-MM-dd HH:mm:ss") + suffix + AppModel.Settings.ToUserInfoString();
        }

        #endregion

        #region Authenticate

        /// <summary>
        /// Device authentication. A hint or a missing Success result both mean the user must log in
        /// interactively, so the step fails and a restart leads to the authorization popup.
        /// </summary>
        private void Authenticate(Action<Exception> onFinish)
        {
            _onFinishAuth = onFinish;

            var cmd = new AuthenticateCmd();
            cmd
                .IfOk(c =>
                    {
                        try
                        {
                            AuthenticateCmd.Output output = cmd.Dto;
                            if(output.Hint != null)
                            {
                                // The hint's email is kept as the explicit login so that the popup
                                // can be prefilled after the restart.
                                AppModel.Auth.ExplicitLogin = ExplicitLogin.Global(output.Hint.Email, null);
                                AppModel.Auth.Option = AuthOption.InteractionRequired;
                                _onFinishAuth(new CreatedWithStacktraceException("Interaction required"));
                                RequestRestart();
                                return;
                            }

                            if(output.Success == null)
                            {
                                AppModel.Auth.Option = AuthOption.InteractionRequired;
                                _onFinishAuth(new CreatedWithStacktraceException("Interaction required"));
                                RequestRestart();
                                return;
                            }

                            // Game server settings must be updated before the gsSettings reads
                            // below, because the credentials and cluster come from this update.
                            AppModel.Settings.GameServer.Update(cmd.Dto);

                            GameServerSettings gsSettings = AppModel.Settings.GameServer;
                            Log.DebugFormat("Authenticate ok: [socialId={0}] [clusterId={1}]",
                                            gsSettings.Credentials.UserSocialId,
                                            gsSettings.Cluster.Id
                                            );
                            
                            // Missing social data is replaced by an empty object, so SocialId and
                            // Locale are always set from the credentials.
                            var socialData = output.Success.SocialData ?? new UserSocialData();
                            socialData.SocialId = gsSettings.Credentials.UserSocialId;
                            socialData.Locale = gsSettings.Credentials.Locale;
                            AppModel.Settings.SocialUser = new CommonSocialData
                                {
                                    Data = socialData,
                                    NetworkConnectionDto = output.Success.NetworkConnectionDto
                                };

                            // The inviter is remembered in fields and passed to SignInCmd later in
                            // the chain.
                            if(output.Success.Inviter != null)
                            {
                                _socialInviterId = AuthManager.CreateSocialId(output.Success.Inviter.InviterSocialId);
                                _socialInvitationNetworkId = output.Success.Inviter.SocialInvitationNetworkId;
                            }

                            AppModel.Advertising.SetUserId(gsSettings.Credentials.UserSocialId);

                            // The push token is sent only when authentication did not already set
                            // it and a token exists.
                            if(!cmd.IsTokenSetted && !string.IsNullOrEmpty(AppModel.Settings.Device.PushNotificationsToken))
                                new SetDeviceTokenAuthCmd(AppModel.Settings.Device.PushNotificationsToken).Execute();

                            StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.Authenticated);
                            LoginConnectionStatus.OnOk();
                            _onFinishAuth(null);
                        }
                        catch(Exception ex)
                        {
                            Log.Error("Error on Authenticate result processing: " + ex, ex);
                            OnAuthenticateFailed(cmd, ex);
                        }
                    })
                .IfError(c => OnAuthenticateFailed(cmd, null))
                .Execute();
        }

        /// <summary>
        /// Authentication error dialog. Its buttons come from the error manager for this fault.
        /// Continue, Retry and Relogin all rerun Authenticate with the same continuation.
        /// </summary>
        private void OnAuthenticateFailed([NotNull] AuthenticateCmd cmd, [CanBeNull] Exception ex)
        {
            try
            {
                LoginConnectionStatus.OnError();

                var dto = ex == null ? cmd.FaultDto : new FaultDto(ex);

                var globalEvent = new GlobalEventAuthCmdError();
                globalEvent.Tag = cmd.Tag;
                globalEvent.FaultDto = dto;
                globalEvent.Message = AppModel.Errors.GetMessage(dto, ErrorSource.Auth);
                globalEvent.Buttons = AppModel.Errors.GetButtons(dto, ErrorSource.Auth, false);
                globalEvent.NativePopup = AppModel.Errors.NeedNativePopup(dto, ErrorSource.Auth);

                globalEvent.ResultProcessingAction = r =>
                    {
                        switch(r)
                        {
                            case ErrorDialogResult.Continue:
                            case ErrorDialogResult.Retry:
                            case ErrorDialogResult.Relogin:
                                Authenticate(_onFinishAuth);
                                break;
                            case ErrorDialogResult.LogOut:
                                // When global user validation fails, only the password of the
                                // explicit login is cleared, so the email stays prefilled. Any
                                // other fault drops the explicit login entirely.
                                if(dto.ErrorCode == ErrorCode.GlobalUserValidationFailed && AppModel.Auth.ExplicitLogin != null)
                                    AppModel.Auth.ExplicitLogin.GlobalCredentials.Password = null;
                                else
                                    AppModel.Auth.ExplicitLogin = null;
                                AppModel.Auth.Option = AuthOption.InteractionRequired;
                                _onFinishAuth(new CreatedWithStacktraceException("Interaction required (DialogResult:LogOut)"));
                                RequestRestart();
                                break;
                            case ErrorDialogResult.Support:
                                _onFinishAuth(new CreatedWithStacktraceException("Interaction required (DialogResult:Support)"));
                                AppViewModel.KayakoSupport.OpenSupportForm();
                                // This branch checks the settings flag, while the other handlers
                                // check KayakoSupportManager.CanUse. That static flag is only
                                // assigned during sign-in, which comes after this step.
                                if (!AppModel.Settings.CanUseKayako)
                                {
                                    AppModel.Auth.ExplicitLogin = null;
                                    AppModel.Auth.Option = AuthOption.InteractionRequired;
                                    RequestRestart();
                                }
                                break;
                        }
                    };

                globalEvent.TimeoutMs = LoginConnectionStatus.GetTimeout();

                StaticEvent.DispatchEnqueue(globalEvent);
            }
            catch(Exception ex2)
            {
                Log.Error("Critical error on Authenticate error handling: " + ex2, ex2);
                AppViewModel.Dialogs.OpenNativeMessageBox("Login", "Critical error on Authenticate:\r\n" + ex2.Message + (ex != null ? "\r\n" + ex.Message : string.Empty));
            }
        }

#endregion

        #region SingIn

        /// <summary>
        /// Sends the known static data hashes so that the server can omit static data the cache
        /// already holds.
        /// </summary>
        private void SignIn(Action<Exception> onFinish)
        {
            _onFinishSignin = onFinish;
            SignIn(new SignInCmd(_socialInviterId, _socialInvitationNetworkId, _staticDataCache.GetKnownHashes()));
        }

        private void SignIn(SignInCmd signInCmd)
        {

            signInCmd
                .IfStarting(cmd => StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.SingIn))
                .IfOk(cmd =>
                    {
                        try
                        {
                            var signInData = signInCmd.Response.Dto.SignInResult;
                            var staticData = signInCmd.Response.Dto.StaticData;

                            var redirectionSegmentResult = signInData.RedirectionSegmentAddress;
                            if(redirectionSegmentResult != null)
                            {
                                // A redirection address means another segment must handle the
                                // sign-in. The request is re-sent there from the previous command,
                                // and none of the settings below are applied.
                                SignIn(new SignInCmd(signInCmd, redirectionSegmentResult));
                                return;
                            }

                            // Settings are applied before CanUseKayako is copied, because that
                            // flag comes from the updated settings.
                            AppModel.Settings.Update(signInData);

                            KayakoSupportManager.CanUse = AppModel.Settings.CanUseKayako;

                            AppModel.ServerTime.UtcNow = signInData.ServerTime;
                            AppModel.ServerRequestResponse.SessionStartTime = signInData.ServerTime;
                            AppModel.AbTest.Update(signInData);
                            AppModel.DynamicMines.Update(signInData);

                            StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.ModelStarting);

                           // Null static data means the cached entry for StaticDataHash is used.
                           // Otherwise the received data is used and cached under that hash.
                           if(staticData == null)
                                StaticData.Current = _staticDataCache.Load(signInData.StaticDataHash);
                            else
                            {
                                StaticData.Current = staticData;
                                _staticDataCache.Save(signInData.StaticDataHash, staticData);
                            }

                            // The user is initialised before the notes and the EditUser context
                            // that follow, because they read the user's state.
                            AppModel.InitUser(signInData.User, signInData.UserFriendIds);
                            AppModel.Chat.Init(signInData.ChatUsersPerRadioRoom, signInData.ChatUsersPerRegionalRoom, signInData.ChatMaxMessagesPerRoom);

                            UserNote userNote = new UserNote(signInData.User, signInData.SegmentId);
                            // The current user's own note is added to the server list before the
                            // update, so it is always present.
                            signInData.UserNotes.Add(userNote);
							AppModel.UserNotes.Update(signInData.UserNotes);
                            AppModel.LocationNotes.Update(signInData.LocationNotes);
                            AppModel.AllianceNotes.Update(signInData.AllianceNotes);

                            using(var userContext = AppModel.EditUser())
                            {
                                if(userContext.Alliance.UserAllianceId != null
                                   && (userContext.Alliance.UserRankId == null
                                       || userContext.Alliance.UserRankId != AllianceMemberRankId.Invited))
                                {
                                    // FIX obsolete alliance informatino when user canceled invitation but didn't receive accept or reject response
                                    userContext.Alliance.RefreshAlliance();
                                }

                                userContext.Shop.SerRessurectionPrices(signInData.ResurrectionPrices);
                                userContext.Messages.SetGlobalMessages(signInData.LastGlobalMessages);
                                userContext.Quests.Update(signInData.Quests);
                                userContext.Quests.CacheStates();
                                userContext.GlobalEvents.StaticDiscounts.Set(signInData.ActiveStaticDiscounts, signInData.UpcomingStaticDiscounts);
                                // A null VipLevelUp counts as false.
                                userContext.Vip.LevelUpOnSignIn = signInData.VipLevelUp.HasValue && signInData.VipLevelUp.Value;
                                userContext.GameSettings.SaveOptionToLocal();
                            }

                            AppModel.LocalNotifications.Initialize();

                            AppModel.Payments.ResetLoadStoreAttemptsCount();
                            AppModel.Payments.LoadStore(signInData.UnityProducts);

                            // The model starts only after all sign-in data is applied. Logs are
                            // flushed once it is running.
                            AppModel.Start();
                            AppModel.LogService.FlushLogs();

                            StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.ModelStarted);
                            LoginConnectionStatus.OnOk();

                            AppViewModel.Facebook.UpdateAccount();

                            AppModel.Social.Viber.SetConfig();
                            AppModel.Social.Viber.LoadFriends();

                            // Ratings are reported after post-sign-in. This happens only when all
                            // four all-time ratings exist, and experience is added under key 4.
                            // Failure of this command does not affect the login.
                            var postSignInCmd = new PostSignInCmd();
                            postSignInCmd
                                .IfOk(sinInPostParams =>
                                    {
                                        UserRatings userRatings = AppModel.Ratings[AppModel.UserId, RatingPeriod.AllTime];
                                        if(userRatings != null && userRatings.AttackerRating != null && userRatings.DefenderRating != null && userRatings.RobberRating != null && userRatings.RaidsRating != null)
                                        {
                                            Dictionary<int, long> ratings = new Dictionary<int, long>
                                                                                {
                                                                                    {0, userRatings.AttackerRating.Points},
                                                                                    {1, userRatings.DefenderRating.Points},
                                                                                    {2, userRatings.RobberRating.Points},
                                                                                    {3, userRatings.RaidsRating.Points}
                                                                                };
                                            using(var readUserContext = AppModel.ReadUser())
                                            {
                                                ratings.Add(4, readUserContext.Experience.Experience);
                                            }
                                            AppModel.Social.ReportRaitings(ratings);
                                        }
                                    })
                                .Execute();

                            // The sign-in is tracked only when the request carried no URL params.
                            if(signInCmd.Request.Dto.UrlParams == null)
                            {
                                DeviceManager.TrackUserSingIn(signInCmd.Request.Dto);
                            }

                            _onFinishSignin(null);
                        }
                        catch(Exception ex)
                        {
                            Log.Error("Error on SignIn result processing: " + ex, ex);
                            OnSignInFailed(cmd, ex);
                        }
                    })
                .IfError(cmd => OnSignInFailed(cmd, null))
                .Execute();
        }

        /// <summary>
        /// Sign-in error dialog. Retry-like results stop the model before signing in again, because
        /// the model may already have been started.
        /// </summary>
        private void OnSignInFailed([NotNull] IGameCmd cmd, [CanBeNull] Exception ex)
        {


            try
            {
                LoginConnectionStatus.OnError();

                var dto = ex == null ? cmd.Response.FaultDto : new FaultDto(ex);

                var globalEvent = new GlobalEventGameCmdError();
                globalEvent.Command = cmd;
                globalEvent.Message = AppModel.Errors.GetMessage(dto, ErrorSource.SignIn);
                globalEvent.Buttons = AppModel.Errors.GetButtons(dto, ErrorSource.SignIn, false);
                globalEvent.NativePopup = AppModel.Errors.NeedNativePopup(dto, ErrorSource.SignIn);

                globalEvent.ResultProcessingAction = r =>
                    {
                        switch(r)
                        {
                            case ErrorDialogResult.Continue:
                            case ErrorDialogResult.Retry:
                            case ErrorDialogResult.Relogin:
                                AppModel.Stop();
                                // This overload builds a new SignInCmd from the current invite and
                                // cache state, not from a redirected command.
                                SignIn(_onFinishSignin);
                                break;
                            case ErrorDialogResult.LogOut:
                                AppModel.Auth.Option = AuthOption.InteractionRequired;
								_onFinishSignin(new CreatedWithStacktraceException("Interaction required (DialogResult:LogOut)"));
                                RequestRestart();
                                break;
                            case ErrorDialogResult.Support:
                                _onFinishSignin(new CreatedWithStacktraceException("Interaction required (DialogResult:Support)"));
                                AppViewModel.KayakoSupport.OpenSupportForm();
                                if (!KayakoSupportManager.CanUse)
                                {
                                    AppModel.Auth.Option = AuthOption.InteractionRequired;
                                    RequestRestart();
                                }
                                break;
                        }
                    };

                globalEvent.TimeoutMs = LoginConnectionStatus.GetTimeout();

                StaticEvent.DispatchEnqueue(globalEvent);
            }
            catch(Exception ex2)
            {
                Log.Error("Critical error on SignIn error handling: " + ex2, ex2);
                AppViewModel.Dialogs.OpenNativeMessageBox("Login", "Critical error on SignIn:\r\n" + ex2.Message + (ex != null ? "\r\n" + ex.Message : string.Empty));
            }
        }

        #endregion

        /// <summary>
        /// Localization from static data must be initialised before the bundle locale is set.
        /// Setting the locale and loading the delayed bundles run on the main thread.
        /// </summary>
        private void PrepareToFinishLogin(Action<Exception> onFinish)
        {
            _onFinishPrepareToFinishLogic = onFinish;

            Log.Info("Login OK");
            AppViewModel.InitLocalizer(StaticData.Current.ClientLocalization);
            AppModel.MainThread.DispatchOrEnqueue("BundleManager.SetLocale", () =>
                {
                    AppViewModel.AppView.Bundles.SetLocale(Localizer.Instance.CurrentCulture);

                    AppViewModel.AppView.Bundles.RequiredLoaded += OnDelayedRequiredBundlesLoaded;
                    AppViewModel.AppView.Bundles.Load(GlobalEventGameLoadingProgress.DelayedBundlesLoading);
                });
        }

        /// <summary>
        /// Runs post-login setup once the delayed bundles load: notifications, advertising reports,
        /// Game Center and support data. On failure the dialog's retry does not reload. It fails
        /// the step and restarts the app.
        /// </summary>
        private void OnDelayedRequiredBundlesLoaded([CanBeNull] Exception ex)
        {
            AppViewModel.AppView.Bundles.RequiredLoaded -= OnDelayedRequiredBundlesLoaded;

            if(ex == null)
            {
                int userLevel;
                using(var readUser = AppModel.ReadUser())
                {
                    userLevel = readUser.Experience.Level;
                    AppModel.LocalNotifications.ScheduleNotifications(readUser);
                }

                AppModel.Advertising.TryReportReachesLevel(userLevel);
                AppModel.Advertising.TryReportFirstLogin();
                AppModel.Advertising.TryReportSuccessfullyInvitation();
                AppModel.Analytics.TrackNotificationAtLaunch();

                // Game Center is enabled only above level 3, and a login is attempted once it is
                // available but not yet authenticated.
                if(userLevel > 3)
                    AppModel.Social.GameCenter.IsAvaliable = true;

                if(AppModel.Social.GameCenter.IsAvaliable && !AppModel.Social.GameCenter.IsAuthenticated)
                    AppModel.Social.GameCenter.Login();

                if (AppModel.Settings.CanUseKayako)
                {
                    AppViewModel.KayakoSupport.LoadFaq(AppModel.Settings.GetDeviceCulture().TwoLetterISOLanguageName);

                    Dictionary<int, int> knownPostsIds = AppModel.Settings.KnownPostsIds;
                    // The support user is loaded only when known post ids exist.
                    if (knownPostsIds != null && knownPostsIds.Count > 0)
                    {
                        new LoadUserCmd(AppViewModel.KayakoSupport, AppModel.Settings.AppBundleName, AppModel.Settings.GetDeviceCulture().TwoLetterISOLanguageName, AppModel.Settings.DeviceGuid, AppViewModel.KayakoSupport.UserId).Execute();
                    }
                }

                _onFinishPrepareToFinishLogic(null);
            }
            else
            {
                _onFinishLoadRequiredBundled = _onFinishPrepareToFinishLogic;
                ShowBundlesLoadedError(ex,
                    () =>
                        {
                            _onFinishPrepareToFinishLogic(ex);
                            AppModel.Stop();
                            RequestRestart();
                        });
            }
        }

        /// <summary>
        /// If the client is not the latest version, the update prompt is shown. Either answer still
        /// opens the main scene.
        /// </summary>
        private void SwitchToMainScene(Action<Exception> onFinish)
        {
            StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.MainSceneLoading);

            if (AppModel.Settings.GameServer.Credentials.CurrentClientVersionIsLatest())
            {
                AppViewModel.SwitchToScene(SceneId.Main, () => onFinish(null));
            }
            else
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-alertPopup-newVersionAvaliable"),
                       DialogResult.Ok | DialogResult.Cancel,
                       true,
                       result =>
                       {
                           if (result == DialogResult.Ok)
                              Application.OpenURL(BuildSettings.UpdateUrl);

                           AppViewModel.SwitchToScene(SceneId.Main, () => onFinish(null));
                       });
            }
        }

        private void GetWelcomeScreenData(Action<Exception> onFinish)
        {
            _onFinishWelcomeScreenData = onFinish;

            GetWelcomeScreenDataCmd cmd = new GetWelcomeScreenDataCmd();
            cmd
                .IfOk(c => _onFinishWelcomeScreenData(null))
                .IfError(c => OnWelcomeScreenDataFailed(c, null))
                .Execute();
        }

        /// <summary>
        /// Every result except Support, including LogOut, just retries the welcome data request.
        /// </summary>
        private void OnWelcomeScreenDataFailed([NotNull] IAuthCmd cmd, [CanBeNull] Exception ex)
        {
            try
            {
                LoginConnectionStatus.OnError();

                var dto = ex == null ? cmd.Response.FaultDto : new FaultDto(ex);

                var globalEvent = new GlobalEventAuthCmdError();
                globalEvent.Tag = cmd.Tag;
                globalEvent.FaultDto = dto;
                globalEvent.Message = AppModel.Errors.GetMessage(dto, ErrorSource.Auth);
                globalEvent.Buttons = AppModel.Errors.GetButtons(dto, ErrorSource.Auth, false);
                globalEvent.NativePopup = AppModel.Errors.NeedNativePopup(dto, ErrorSource.Auth);

                globalEvent.ResultProcessingAction = r =>
                    {
                        switch(r)
                        {
                            case ErrorDialogResult.Continue:
                            case ErrorDialogResult.Retry:
                            case ErrorDialogResult.Relogin:
                            case ErrorDialogResult.LogOut:
                                GetWelcomeScreenData(_onFinishWelcomeScreenData);
                                break;
                            case ErrorDialogResult.Support:
                                _onFinishWelcomeScreenData(new CreatedWithStacktraceException("Interaction required (DialogResult:Support)"));
                                AppViewModel.KayakoSupport.OpenSupportForm();
                                if (!KayakoSupportManager.CanUse)
                                {
                                    AppModel.Auth.Option = AuthOption.InteractionRequired;
                                    RequestRestart();
                                }
                                break;
                        }
                    };

                globalEvent.TimeoutMs = LoginConnectionStatus.GetTimeout();

                StaticEvent.DispatchEnqueue(globalEvent);
            }
            catch(Exception ex2)
            {
                Log.Error("Critical error on GetWelcomeScreenData error handling: " + ex2, ex2);
                AppViewModel.Dialogs.OpenNativeMessageBox("Login", "Critical error on GetWelcomeScreenData:\r\n" + ex2.Message + (ex != null ? "\r\n" + ex.Message : string.Empty));
            }
        }

        /// <summary>
        /// Skipped when Viber is not installed. A failed check is logged and the chain still
        /// continues, because this step never fails it.
        /// </summary>
        private void CheckViber(Action<Exception> onFinish)
        {
            if (!AppModel.Social.Viber.IsInstalled)
            {
                onFinish(null);
                return;
            }

            _onFinishViber = onFinish;

            CheckViberCmd cmd = new CheckViberCmd();
            cmd
                .IfOk(c =>
                {
                    AppModel.Social.Viber.SetConfig(c.Response.Dto.IsViberUser, c.Response.Dto.State);
                    _onFinishViber(null);
                })
                .IfError(c =>
                {
                    try
                    {
                        Log.ErrorFormat("CheckViber failed. \r\n FaultDto: {0}", JsonMain.ToJsonStr(c.Response.FaultDto, false));
                        _onFinishViber(null);
                    }
                    catch (Exception ex2)
                    {
                        // This message text names Authenticate even though it is in the Viber
                        // handler.
                        Log.Error("Critical error on Authenticate error handling: " + ex2, ex2);
                        AppViewModel.Dialogs.OpenNativeMessageBox("Login", "Critical error on Authenticate:\r\n" + ex2.Message);
                    }
                })
                .Execute();
        }

        /// <summary>
        /// Entry point: records the session start and then routes by the auth option.
        /// </summary>
        public void StartLogin()
        {
            InitLogin();
            ChooseAuthWay();
        }

        /// <summary>
        /// Rejected while any chain is running or a login is marked as started. This prevents two
        /// auth chains from running at once.
        /// </summary>
        public void ContinueLogin()
        {
            if (_currentCmd != null || _startedLogin != null)
            {
                Log.Error("Trying continue login when current login != null");
                return;
            }

            ContinueAuth();
        }

        /// <summary>
        /// A running chain is stopped first, then the state is cleared and the app restarts. When a
        /// login is marked as started but no command exists, nothing happens and the case is only
        /// logged.
        /// </summary>
        public void RequestRestart()
        {
            Log.Info("Requesting restart...");

            if(_currentCmd != null)
            {

                _currentCmd.Stop(() =>
                    {
                        Clear();
                        AppViewModel.Restart();
                    });

                Log.Info("Requesting restart = waiting for ComplexCmd to finish");
            }
            else if(_startedLogin != null)
            {
                Log.Error("Requesting restart = CurrentCmd is null but login has been started");
            }
            else
            {
                AppViewModel.Restart();
            }

        }

        /// <summary>
        /// The intro path does no auth. It clears _currentCmd on both success and error, but never
        /// sets _startedLogin.
        /// </summary>
        private void GetRequiredBundlesAndShowIntro()
        {
            InitAuthData();

            _currentCmd = new ComplexCmd(
                CheckViber,
                LoadManifest,
                LoadRequiredBundles,
                GetWelcomeScreenData);

            _currentCmd
                .IfOk(cmd => 
                    {
                        _currentCmd = null;
                        AppViewModel.SwitchToIntroScene();
                    })
                .IfError(cmd => _currentCmd = null)
                .Execute();
        }

        private void StartAuth()
        {
            // The atomic claim lets only one auth chain start. Concurrent calls return with no
            // effect until Clear runs.
            if(Interlocked.CompareExchange(ref _startedLogin, this, null) != null)
                return;

            InitAuthData();

            _currentCmd = new ComplexCmd(
                LoadManifest,
                Authenticate,
                LoadRequiredBundles,
                SignIn,
                PrepareToFinishLogin,
                SwitchToMainScene);

            _currentCmd
                .IfStarting(cmd => StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.Authenticating))
                .IfFinished(cmd => Clear())
                .Execute();
        }

        /// <summary>
        /// Same as StartAuth without the manifest and bundle steps. Those are assumed to be done
        /// already, and the caches are not recreated here.
        /// </summary>
        private void ContinueAuth()
        {
            if(Interlocked.CompareExchange(ref _startedLogin, this, null) != null)
                return;

            _currentCmd = new ComplexCmd(
                Authenticate,
                SignIn,
                PrepareToFinishLogin,
                SwitchToMainScene);

            _currentCmd
                .IfStarting(cmd => StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.Authenticating))
                .IfFinished(cmd => Clear())
                .Execute();
        }

        private void InitAuthData()
        {
            _manifestCache = new ManifestCache();
            _staticDataCache = new StaticDataCache();
        }

        private void InitLogin()
        {
            AppModel.Advertising.ReportGameSessionStart();
            AppModel.Advertising.SetCrittercismBreadcrumbEnabled(true);

            AppViewModel.TrackScene(SceneId.Loading);
        }

        private void Clear()
        {
            _startedLogin = null;
            _currentCmd = null;
        }

        /// <summary>
        /// Routes login by the auth option. After any branch, the option is reset to Default, so
        /// one-shot options like ForceLogin apply to a single pass.
        /// </summary>
        private void ChooseAuthWay()
        {
            switch(AppModel.Auth.Option)
            {
                case AuthOption.InteractionRequired:
                    var parameters = null as AuthorizationContext.State;
                    if(AppModel.Auth.ExplicitLogin != null && AppModel.Auth.ExplicitLogin.IsGlobalWithoutPassword)
                       parameters = new AuthorizationContext.State {BraredexIdMode = true};

                    AppViewModel.Popups.Open(PopupType.AuthorizationPopup, parameters);
                    break;

                case AuthOption.ClearLogin:
                    GetRequiredBundlesAndShowIntro();
                    break;

                case AuthOption.ForceLogin:
                    StartAuth();
                    break;

                case AuthOption.Support:
                    AppViewModel.Forms.Open(FormType.SupportForm);
                    // The restart happens when the support form chain closes.
                    AppViewModel.Forms.FormsChainOpened.OnChange += RestartAfterSupportClosing;
                    break;

                case AuthOption.Default:
                    if(AppModel.Auth.ExplicitLogin != null && AppModel.Auth.ExplicitLogin.IsGlobalWithoutPassword)
                    {
                        AppViewModel.Popups.Open(PopupType.AuthorizationPopup, new AuthorizationContext.State{BraredexIdMode=true});
                    }
                    else if(AppModel.Auth.ExplicitLogin != null)
                    {
                        StartAuth();
                    }
                    else if(!AppModel.Auth.HasState())
                    {
                        GetRequiredBundlesAndShowIntro();
                    }
                    else
                    {
                        var user = AppModel.Auth.GetCurrent();
                        if(user == null)
                        {
                            AppViewModel.Popups.Open(PopupType.AuthorizationPopup);
                        }
                        else if(user.IsGlobalWithoutPassword)
                        {
                            // A stored global user without a password gets its email kept for the
                            // popup. The option set here is overwritten by the reset below.
                            AppModel.Auth.ExplicitLogin = ExplicitLogin.Global(user.GlobalCredentials.Email, null);
                            AppModel.Auth.Option = AuthOption.InteractionRequired;
                            AppViewModel.Popups.Open(PopupType.AuthorizationPopup);
                        }
                        else
                        {
                            StartAuth();
                        }
                    }
                    break;
            }

            AppModel.Auth.Option = AuthOption.Default;
        }

        private void RestartAfterSupportClosing()
        {
            // Acts only when the forms chain closes, and then unsubscribes so it restarts just
            // once.
            if (!(bool)AppViewModel.Forms.FormsChainOpened)
            {
                AppViewModel.Forms.FormsChainOpened.OnChange -= RestartAfterSupportClosing;
                AppModel.Auth.Option = AuthOption.InteractionRequired;
                RequestRestart();
            }
        }
    }
}
