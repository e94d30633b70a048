using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using Assets.Dependencies.Build;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Login.Commands;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.ViewModel.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Gameplay.Static;
using Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// The game's main thread: the model and the engine stand-in are used from one thread, as in Unity,
    /// so each test runs its body here, after the start steps AppView takes. The engine keeps its files in a temp folder of this run.
    /// </summary>
    internal static class Main
    {
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        /// <summary>The support desk's store folder (BuildSettings.KayakoUrl), empty at start.</summary>
        public static readonly string SupportStore;

        static Main()
        {
            var data = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
            SupportStore = Directory.CreateDirectory(Path.Combine(data, "support")).FullName;
            Environment.SetEnvironmentVariable("UNITY_DATA_ROOT", data);
            new Thread(() =>
            {
                // As AppView does on start.
                AppModel.MainThread.InitOnMainThread();
                AppModel.Init();
                var localizer = new NguiLocalizerWrapper { CurrentCulture = AppModel.Settings.GetDeviceCulture() };
                localizer.Init(localizer.CurrentCulture.TwoLetterISOLanguageName);
                Localizer.Init(localizer);
                BuildSettings.CurrentConfig.KayakoUrl = SupportStore;
                foreach (var action in Work.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Applies a SignIn2 reply as LoginManager does: the server stand-in's sign-in template, user
        /// and static data (its data file), which the test may first change.
        /// </summary>
        public static void SignIn(Action<JObject> editWorld = null)
        {
            var world = JObject.Parse(File.ReadAllText(Path.Combine(Root, "stubs/GameServer/Data/world.json")));
            editWorld?.Invoke(world);
            // As the stand-in fills it in: its own address as the one segment, and the user.
            world["signIn"]["a"] = new JArray("127.0.0.1:9");
            world["signIn"]["u"] = world["user"];
            var reply = new JObject { ["l"] = world["signIn"], ["s"] = world["staticData"] }.ToString();

            var signIn = JsonMain.FromJsonStr<SignInResultDto2>(reply);
            AppModel.Settings.Update(signIn.SignInResult);
            AppModel.ServerTime.UtcNow = signIn.SignInResult.ServerTime;
            StaticData.Current = signIn.StaticData;
            AppModel.InitUser(signIn.SignInResult.User, signIn.SignInResult.UserFriendIds);
        }

        /// <summary>
        /// Authenticates at the server stand-in on the port and signs in at the game server it names, then applies
        /// the reply as LoginManager does; on the main thread (inside Run). Returns the SignIn2 command.
        /// </summary>
        public static SignInCmd SignInAt(int port)
        {
            AppModel.Settings.AuthServer = new AuthServerSettings("http://127.0.0.1:" + port + "/auth.ashx");
            var authenticate = new AuthenticateCmd();
            var done = false;
            authenticate.IfFinished(c => done = true).Execute();
            Until(() => done);
            Assert.True(authenticate.Dto != null, "" + authenticate.FaultDto + authenticate.Response?.FaultDto);
            AppModel.Settings.GameServer.Update(authenticate.Dto);
            var credentials = AppModel.Settings.GameServer.Credentials;
            AppModel.Settings.SocialUser = new CommonSocialData { Data = new UserSocialData { SocialId = credentials.UserSocialId, Locale = credentials.Locale } };
            var signIn = new SignInCmd(null, default(Assets.Model.Base.Gameplay.Invitation.SocialInvitationNetworkId), new string[0]);
            done = false;
            signIn.IfFinished(c => done = true).Execute();
            Until(() => done);
            var result = signIn.Response.Dto.SignInResult;
            AppModel.Settings.Update(result);
            AppModel.ServerTime.UtcNow = result.ServerTime;
            StaticData.Current = signIn.Response.Dto.StaticData;
            AppModel.InitUser(result.User, result.UserFriendIds);
            return signIn;
        }

        /// <summary>The repository's folder.</summary>
        public static readonly string Root = RepositoryOf();

        private static string RepositoryOf([CallerFilePath] string thisFile = null)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "../.."));
        }

        /// <summary>
        /// Starts the server stand-in (stubs/GameServer, built beside the tests) on a free loopback port, once
        /// it listens; the caller kills it.
        /// </summary>
        public static Process StartServer(out int port)
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var server = Process.Start(new ProcessStartInfo("dotnet",
                Path.Combine(Root, "stubs/GameServer/bin/Debug/net10.0/GameServer.dll") + " " + port)
                { RedirectStandardOutput = true });
            Assert.Contains("listening", server.StandardOutput.ReadLine());
            return server;
        }

        /// <summary>
        /// Stops the periodic refresh (the model's timer sends one at start, from its own thread) once a refresh that
        /// is being sent has gone, so the test's own requests alone take the pending changes and replies.
        /// </summary>
        public static void WithoutAutoRefresh()
        {
            AppModel.Settings.GameServer.AutoRefreshEnabled = false;
            Thread.Sleep(1500);
        }

        /// <summary>Runs the main thread's queues, as AppView's frames do, until the condition holds (10 s at most).</summary>
        public static void Until(Func<bool> condition)
        {
            for (var i = 0; i < 500 && !condition(); i++)
            {
                Thread.Sleep(20);
                AppModel.MainThread.TryDispatchEventQueuesOnMainThread();
            }
            Assert.True(condition());
        }

        public static void Run(Action body)
        {
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Work.Add(() =>
                {
                    try { body(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            error?.Throw();
        }

        /// <summary>The sign-in result of the test running in AtServer.</summary>
        public static SignInResultDto SignInResult { get; private set; }

        /// <summary>
        /// Runs the body on the main thread signed in at a fresh server stand-in, with the rest of the sign-in applied as
        /// LoginManager does (the notes, resurrection prices, news, quests, store products) and the model started, so replies are
        /// applied (a full refresh too); stopped after, which empties the note caches. The body gets the server's port.
        /// </summary>
        public static void AtServer(Action<int> body)
        {
            var server = StartServer(out var port);
            try
            {
                Run(() =>
                {
                    SignInResult = SignInAt(port).Response.Dto.SignInResult;
                    SignInResult.UserNotes.Add(new Assets.Model.Base.Gameplay.Users.Notes.UserNote(SignInResult.User, SignInResult.SegmentId));
                    AppModel.UserNotes.Update(SignInResult.UserNotes);
                    AppModel.LocationNotes.Update(SignInResult.LocationNotes);
                    AppModel.AllianceNotes.Update(SignInResult.AllianceNotes);
                    using (var user = AppModel.EditUser())
                    {
                        user.Shop.SerRessurectionPrices(SignInResult.ResurrectionPrices);
                        user.Messages.SetGlobalMessages(SignInResult.LastGlobalMessages);
                        user.Quests.Update(SignInResult.Quests);
                        user.Quests.CacheStates();
                    }
                    AppModel.Payments.LoadStore(SignInResult.UnityProducts);
                    AppModel.Start();
                    // The model's timer refreshes the daily quests at start (the stored refresh is long past); the body follows it.
                    Until(() => { using (var user = AppModel.ReadUser()) return AppModel.BackgroundGameCmdAllowed && user.Quests.DailyQuestData.RefreshesNumber > 0; });
                    try { body(port); }
                    finally { AppModel.Stop(); }
                });
            }
            finally { server.Kill(); server.WaitForExit(); }
        }

        /// <summary>Executes a game command and runs the main thread's queues until it has finished (inside Run).</summary>
        public static void Execute<TRequest, TResponse>(Assets.Model.Base.Network.GameServer.BaseGameCmd<TRequest, TResponse> cmd)
            where TRequest : Assets.Model.Base.Network.GameServer.GameRequest
            where TResponse : Assets.Model.Base.Network.GameServer.GameResponse, new()
        {
            var done = false;
            cmd.IfFinished(() => done = true).Execute();
            Until(() => done);
        }
    }
}
