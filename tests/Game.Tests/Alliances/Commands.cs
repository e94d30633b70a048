using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Network.GameServer;

namespace Game.Tests
{
    /// <summary>Runs the program's commands as its contexts do, on the main thread, until they finish.</summary>
    internal static class Commands
    {
        /// <summary>
        /// Runs the body on the main thread signed in at a fresh server stand-in, the sign-in's quests applied
        /// and the model started as LoginManager does (and stopped after, which empties the note caches).
        /// </summary>
        public static void AtServer(System.Action body)
        {
            var server = Main.StartServer(out var port);
            try
            {
                Main.Run(() =>
                {
                    var signIn = Main.SignInAt(port).Response.Dto.SignInResult;
                    using (var user = AppModel.EditUser())
                    {
                        user.Quests.Update(signIn.Quests);
                        user.Quests.CacheStates();
                    }
                    AppModel.Start();
                    try { body(); }
                    finally { AppModel.Stop(); }
                });
            }
            finally { server.Kill(); server.WaitForExit(); }
        }

        public static bool Ok<TRequest, TResponse>(BaseGameCmd<TRequest, TResponse> cmd)
            where TRequest : GameRequest where TResponse : GameResponse, new()
        {
            bool? ok = null;
            cmd.IfOk(() => ok = true).IfError(() => ok = false).Execute();
            Main.Until(() => ok != null);
            return ok.Value;
        }

        public static bool Ok<T>(WrapperCmd<T> cmd)
        {
            bool? ok = null;
            cmd.IfOk(() => ok = true).IfError(() => ok = false).Execute();
            Main.Until(() => ok != null);
            return ok.Value;
        }

        /// <summary>The embassy's create button: the player leads a new alliance, loaded as the client loads it.</summary>
        public static void CreateAlliance(string name, string shortName)
        {
            Xunit.Assert.True(Ok(new CreateAllianceCmd(name, shortName, "bg:1,img:1,col:1")));
            Main.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.HasAlliance; });
        }
    }
}
