/*
 * Tests of the sign-in jobs. Each test runs its body through OnNewDevice, which starts a server
 * process, copies its standard output into a shared list on a background task, and runs the body
 * on the main thread after wiping the saved auth state. Commands run through Run, which hooks
 * IfFinished before Execute and pumps the main thread until the command finishes. Authenticate
 * sets AppModel.Auth.ExplicitLogin first, so the AuthenticateCmd it runs picks that login up. The
 * tests then check AppModel.Auth's current account and the commands' Dto or FaultDto, and Logged
 * searches the server log under the lock the reader task also takes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Assets.Dependencies.Helpers;
using Assets.Model.Base;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Effects.Commands;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Gameplay.Login.Commands;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.ViewModel.Base.Popups;
using Facebook.Unity;
using Xunit;
using ConnectFacebookCmd = Assets.Model.Base.Common.SocialInteraction.Facebook.Commands.ConnectFacebookCmd;
using GetFacebookUsersCmd = Assets.Model.Base.Common.SocialInteraction.Facebook.Commands.GetFacebookUsersCmd;
using SetFacebookInviterCmd = Assets.Model.Base.Common.SocialInteraction.Facebook.Commands.SetFacebookInviterCmd;

namespace Game.Tests.Login
{
    /// <summary>
    /// The sign-in jobs against the auth stand-in, each from a device without sign-in state.
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// J04 and J05 both bind this address to the first account, 1001.
        /// </summary>
        private const string Email = "tester@example.com";

        /// <summary>Runs the body on the main thread against a new server (port, its log) on a device without sign-in state, cleared again after.</summary>
        private static void OnNewDevice(Action<int, List<string>> body)
        {
            // StartServer hands back the process and sets the port through the out parameter; the
            // body needs the port to sign in.
            var server = Main.StartServer(out var port);
            var log = new List<string>();
            // The reader loop ends when ReadLine returns null, which happens once the process is
            // killed and its output closes. Each line is added under a lock on the list because
            // Logged reads the same list from the main thread.
            Task.Run(() => { string line; while ((line = server.StandardOutput.ReadLine()) != null) lock (log) log.Add(line); });
            try
            {
                // ClearDevice runs inside the same Main.Run, ahead of the body, so the body never
                // starts with sign-in state left by an earlier test.
                Main.Run(() => { ClearDevice(); body(port, log); });
            }
            finally
            {
                // This runs in finally, so it happens even when an assertion in the body throws.
                // WaitForExit makes sure the process is gone before the next test starts its own
                // server.
                Main.Run(ClearDevice);
                server.Kill();
                server.WaitForExit();
            }
        }

        private static void ClearDevice()
        {
            // Both settings stores are cleared before Initialize. If Initialize ran first, Auth
            // would reload the state that is about to be deleted.
            AppModel.Settings.Local.DeleteKey("AuthManager.State");
            AppModel.Settings.Cloud.DeleteKey("AuthManager.State");
            AppModel.Auth.ExplicitLogin = null;
            AppModel.Auth.Initialize();
            AppModel.Social.Facebook.Logout();
        }

        /// <summary>Executes the command and runs the main thread's queues until it finishes.</summary>
        private static T Run<T>(T cmd)
        {
            // IfFinished is hooked before Execute, so a command that finishes at once still sets
            // the flag. The calls are dynamic because T is unconstrained: any command type with
            // IfFinished(Action) and Execute works, and one without them fails only at run time.
            var done = false;
            ((dynamic)cmd).IfFinished((Action)(() => done = true));
            ((dynamic)cmd).Execute();
            // The command itself is returned, so callers can read its Dto or FaultDto once it has
            // finished.
            Main.Until(() => done);
            return cmd;
        }

        private static AuthenticateCmd Authenticate(ExplicitLoginData login)
        {
            // Passing null, as J66 does, leaves no explicit login set for the command.
            AppModel.Auth.ExplicitLogin = login;
            return Run(new AuthenticateCmd());
        }

        private static bool Logged(List<string> log, string text)
        {
            // This is a substring match, so any log line that contains the text counts.
            lock (log) return log.Any(l => l.Contains(text));
        }

        [Fact]
        public void J01_SignInIsTrackedOnceTheDeviceGivesItsAdvertisingId()
        {
            OnNewDevice((port, log) =>
            {
                var signIn = Main.SignInAt(port);
                // A fresh sign-in request carries no URL parameters.
                Assert.Null(signIn.Request.Dto.UrlParams);
                DeviceManager.TrackUserSingIn(signIn.Request.Dto);
                // Steps the host three times by the advertising-info delay, so the id the tracking
                // waits on is delivered. Only then can the server log the tracking call.
                for (var i = 0; i < 3; i++) UnityEngine.Host.Step(com.braredex.DeviceInfo.AdvertisingInfoSeconds);
                Main.Until(() => Logged(log, "TrackUserSignIn"));
                Assert.Equal("38400000-8cf0-11bd-b23e-10b96e40000d", DeviceManager.RequestGoogleAdvertisingId());
            });
        }

        [Fact]
        public void J02_J03_FirstStartGetsThePlayerAndNewGameANewGuest()
        {
            OnNewDevice((port, log) =>
            {
                // The first sign-in on a clear device returns account 1001.
                Assert.Equal(1001, Main.SignInAt(port).Response.Dto.SignInResult.User.Id);
                Assert.True(Authenticate(ExplicitLogin.NewGame(1)).Dto.Success != null);
                var guest = AppModel.Auth.GetCurrent();
                Assert.True(guest.IsGuest);
                Assert.NotEqual(1001, guest.Credentials.Id);
                // The command clears the explicit login once it has used it.
                Assert.Null(AppModel.Auth.ExplicitLogin);
                // A later plain sign-in returns the guest, so the device now keeps the guest's
                // credentials.
                Assert.Equal(guest.Credentials.Id, Main.SignInAt(port).Response.Dto.SignInResult.User.Id);

                var popup = new NordsAuthorizationContext();
                popup.OnBraredexLogin();
                // The popup's login option switches its ShowMode to LoginWithPlId.
                Assert.Equal((int)NordsAuthorizationContext.Mode.LoginWithPlId, popup.ShowMode.Value);
            });
        }

        [Fact]
        public void J04_RegisteredEmailIsBoundAndSignsItsAccountIn()
        {
            OnNewDevice((port, log) =>
            {
                Main.SignInAt(port);
                // The first bind returns no fault, and the current account then carries the email.
                // Binding the same address again faults with code -213.
                Assert.False(Run(new ConnectToGlobalIdCmd(Email, "secret12", true)).FaultDto != null);
                Assert.Equal(Email, AppModel.Auth.GetCurrent().GlobalCredentials.Email);
                Assert.Equal(-213, Run(new ConnectToGlobalIdCmd(Email, "secret12", true)).FaultDto.Code);

                // A hash of another password faults with code -202. The upper-cased address with
                // the right hash still signs in 1001, and the stored email stays as first bound.
                Assert.Equal(-202, Authenticate(ExplicitLogin.Global(Email, SignatureUtils.GetMd5Hash("wrong1"))).FaultDto.Code);
                Authenticate(ExplicitLogin.Global(Email.ToUpper(), SignatureUtils.GetMd5Hash("secret12")));
                Assert.Equal(1001, AppModel.Auth.GetCurrent().Credentials.Id);
                Assert.Equal(Email, AppModel.Auth.GetCurrent().GlobalCredentials.Email);
            });
        }
        [Fact]
        public void J05_AnEmailLoginLeavingTheGuestAsksTheServersQuestionAndTheAnswerGoesBack()
        {
            OnNewDevice((port, log) =>
            {
                Main.SignInAt(port);
                Run(new ConnectToGlobalIdCmd(Email, "secret12", true));
                Authenticate(ExplicitLogin.NewGame(1));
                // The guest's id is kept so the end of the test can find it in guest slot 1.
                var guest = AppModel.Auth.GetCurrent().Credentials.Id;
                // The popup as AskQuestionPopupManager opens it.
                AuthQuestionContext popup = null;
                // The handler builds the popup with the event's parameters and its callback, as in
                // the comment above.
                AuthQuestionContext.State question = null;
                Action<GlobalEventAskQuestion> ask = e =>
                {
                    popup = new AuthQuestionContext();
                    popup.SetState(question = new AuthQuestionContext.State { QuestionParams = e.Params, OnOptionSelected = e.ResultCallback });
                };
                // The handler is removed in finally, so a later test's question does not open this
                // popup too.
                StaticEvent.SubscribeAsyncOnMainThread("AccountTests.Ask", ask);
                try
                {
                    AppModel.Auth.ExplicitLogin = ExplicitLogin.Global(Email, SignatureUtils.GetMd5Hash("secret12"));
                    var done = false;
                    var authenticate = new AuthenticateCmd();
                    authenticate.IfFinished(() => done = true).Execute();
                    Main.Until(() => popup != null);
                    // The command is still unfinished while the question is open; it waits for the
                    // answer.
                    Assert.False(done);
                    // Picks the option whose TransparentData is "switch". First throws if the
                    // server offers no such option.
                    popup.SelectOption(question.QuestionParams.Options.First(o => o.TransparentData == "switch"));
                    Main.Until(() => done);
                    // The chosen option goes back in the request's ActionResults, which must hold
                    // exactly one entry.
                    Assert.Equal("switch", authenticate.Request.Dto.ActionResults.Single().AskQuestionParams.TransparentData);
                }
                finally
                {
                    StaticEvent.Unsubscribe(ask);
                }
                Assert.Equal(1001, AppModel.Auth.GetCurrent().Credentials.Id);
                // After the switch the current account is 1001, and the earlier guest is still
                // kept in slot 1.
                Assert.Equal(guest, AppModel.Auth.GetGuest(1).Credentials.Id);
            });
        }

        [Fact]
        public void J06_TwoClustersAreKnownAndSwitchingSignsInOnTheOther()
        {
            OnNewDevice((port, log) =>
            {
                Main.SignInAt(port);
                var settings = new Assets.ViewModel.Base.Forms.Settings.VariaSettingsContext();
                settings.Set(null);
                // With a null state, the settings context shows server selection.
                Assert.True(settings.ShowServerSelection.Value);

                // The cluster-2 response updates the game-server settings, so Cluster.Id becomes 2
                // and the account there is not 1001.
                AppModel.Settings.GameServer.Update(Authenticate(ExplicitLogin.Cluster(2)).Dto);
                Assert.Equal(2, AppModel.Settings.GameServer.Cluster.Id);
                Assert.NotEqual(1001, AppModel.Auth.GetCurrent().Credentials.Id);
                Authenticate(ExplicitLogin.Cluster(1));
                Assert.Equal(1001, AppModel.Auth.GetCurrent().Credentials.Id);
            });
        }

        [Fact]
        public void J07_FacebookConnectsTheTestIdentityAndItsFriendsLoad()
        {
            OnNewDevice((port, log) =>
            {
                Main.SignInAt(port);
                var facebook = AppModel.Social.Facebook;
                bool? loggedIn = null;
                facebook.Login((ok, error) => loggedIn = ok);
                // The result is asserted without waiting, so the login callback has already run
                // here.
                Assert.True(loggedIn);
                Assert.Null(Run(new ConnectFacebookCmd(null, true)).Dto.Error);
                Assert.Equal(FB.TestUserId, AppModel.Auth.GetCurrent().FacebookCredentials.UserId);
                facebook.UpdateAccount();
                // Waits until the friend note for this Facebook id has loaded with its social id,
                // before that id is set as the inviter.
                Main.Until(() => facebook.Notes[100000000000002L] != null && facebook.Notes[100000000000002L].SocialId == "um2001");
                Assert.Null(Run(new SetFacebookInviterCmd("100000000000002")).FaultDto);

                // Another user of the device: the Facebook id is another account's until that one is named as known.
                Authenticate(ExplicitLogin.NewGame(1));
                var guest = AppModel.Auth.GetCurrent().Credentials.Id;
                // The Facebook id already belongs to 1001, so the first connect reports that user.
                // Naming "um1001" with false then connects it to the guest, and a Facebook login
                // returns the guest.
                Assert.Equal(1001, Run(new ConnectFacebookCmd(null, true)).Dto.Error.UserId);
                Assert.Null(Run(new ConnectFacebookCmd("um1001", false)).Dto.Error);
                Authenticate(ExplicitLogin.Facebook());
                Assert.Equal(guest, AppModel.Auth.GetCurrent().Credentials.Id);
            });
        }

        [Fact]
        public void J60_GameCenterAndGooglePlayGetThePlayersScoresAndAchievements()
        {
            OnNewDevice((port, log) =>
            {
                // A session of an earlier test (Game Center signed in) may have reported these achievements: the stop empties them.
                AppModel.Stop();
                Main.SignInAt(port);
                Run(new PostSignInCmd());
                // The attacker rating's all-time points are what gets reported as rating 0.
                var attack = AppModel.Ratings[AppModel.UserId, RatingPeriod.AllTime].AttackerRating.Points;
                // Console output is redirected to catch the lines the Game Center and Google Play
                // layers print. The old writer is restored in finally so later output is not lost.
                var console = Console.Out;
                var printed = new StringWriter();
                Console.SetOut(printed);
                try
                {
                    AppModel.Social.GameCenter.Login();
                    AppModel.Social.GooglePlay.ForceLogin(null);
                    AppModel.Social.ReportRaitings(new Dictionary<int, long> { { 0, attack } });
                    using (var user = AppModel.ReadUser()) user.Stats.ProcessSocialAchievements();
                    // The wait ends on the Game Center achievement line. The other lines are then
                    // checked against fixed text.
                    Main.Until(() => printed.ToString().Contains("[GameCenter] achievement"));
                }
                finally
                {
                    Console.SetOut(console);
                }
                Assert.Contains("[GameCenter] score gc_board_attack = 1800", printed.ToString());
                Assert.Contains("[GooglePlay] score gp_board_attack = 1800", printed.ToString());
                Assert.Contains("[GooglePlay] achievement gp_buildings_10 = 100%", printed.ToString());
                Assert.Contains("[GameCenter] achievement gc_buildings_50 = 24%", printed.ToString());
            });
        }

        [Fact]
        public void J64_SavedSoundAndNotificationChoicesComeBackAtTheNextSignIn()
        {
            OnNewDevice((port, log) =>
            {
                Main.SignInAt(port);
                bool sound;
                using (var user = AppModel.EditUser())
                    user.GameSettings.SoundsEnabled = sound = !user.GameSettings.SoundsEnabled;
                Run(new RemoveFinishedStatesCmd());
                // Turns notification setting 1 off.
                Run(new SetNotificationSettingsCmd(new Dictionary<int, bool> { { 1, false } }));

                // A second sign-in reloads the user, which must come back with both saved choices.
                Main.SignInAt(port);
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(sound, user.GameSettings.SoundsEnabled);
                    Assert.False(user.RawGameData.UnityNotificationData.InternalNotificationSettings[1]);
                }
            });
        }

        [Fact]
        public void J66_IncognitoChoiceIsKeptForTheNextSignIn()
        {
            OnNewDevice((port, log) =>
            {
                Main.SignInAt(port);
                // This feature must be on for the incognito choice to apply.
                Assert.True(AppModel.Settings.Features.IncognitoModeEnabled);
                Run(new SetAllowShowProfileCmd(false)); // as OptionsContext sends incognito on: the profile not shown
                // A second authenticate with no explicit login reports incognito mode as on.
                Assert.True(Authenticate(null).Dto.Success.SocialData.IncognitoMode);
            });
        }
    }
}
