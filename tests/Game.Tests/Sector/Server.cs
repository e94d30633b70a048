using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Network.GameServer;
using Xunit;

namespace Game.Tests.Sector
{
    /// <summary>Signs in at a fresh server stand-in and runs the test's body on the main thread; runs the program's commands there.</summary>
    internal static class Server
    {
        /// <summary>The sign-in result of the running test.</summary>
        public static SignInResultDto SignIn;

        public static void Play(Action body)
        {
            Main.AtServer(port => { SignIn = Main.SignInResult; body(); });
        }

        /// <summary>Executes the command until the server's reply is applied; fails when it ends in an error.</summary>
        public static void Exec<TIn, TOut>(UserEditCmd<TIn, TOut> cmd)
        {
            bool ok = false, done = false;
            cmd.IfOk(() => ok = true);
            cmd.IfFinished(() => done = true);
            cmd.Execute();
            Main.Until(() => done);
            Assert.True(ok, cmd.GetType().Name + " failed: " + cmd.Response?.Exception);
        }
    }
}
