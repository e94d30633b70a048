/*
 * Signs the player in before each test with a world edited to hold one bought rename item, then
 * drives commands and user contexts directly. A command's non-public OnStarting step is found by
 * reflection and run inside an open edit context, and its effect is checked through a later read
 * context. Undo runs under its own edit context. The last test checks how read contexts nest on
 * one thread and how another thread's read behaves while one is open.
 */
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Assets.Model.Base;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Network.GameServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests.Model
{
    /// <summary>
    /// The user of a sign-in reply, read and edited through the contexts.
    /// </summary>
    public class UserContextTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test runs after its own sign-in.
        /// </summary>
        public UserContextTests()
        {
            // The player (1001) has 20000 money and has bought one sector-rename item (type 900).
            Main.Run(() => Main.SignIn(world =>
            {
                world["user"]["g"]["bm"]["by"] = JArray.Parse("[{\"d\":1,\"i\":900,\"p\":true}]");
                world["staticData"]["bk"]["i"] = JArray.Parse("[{\"i\":900}]");
            }));
        }

        /// <summary>Runs the command's own start step (Validate, then PreEdit) as the request does.</summary>
        private static void Start(object cmd)
        {
            try
            {
                var type = cmd.GetType();
                // Walks up from the runtime type to the first class that declares OnStarting
                // itself; DeclaredOnly stops inherited matches. If no class declares it, the type
                // becomes null and the call fails.
                while (type.GetMethod("OnStarting", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) == null)
                    type = type.BaseType;
                type.GetMethod("OnStarting", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Invoke(cmd, null);
            }
            catch (TargetInvocationException e)
            {
                // Invoke wraps the command's exception, so the inner one is rethrown with its
                // stack, letting Assert.Throws see ClientLogicException itself.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        [Fact]
        public void EditCommandChangesTheSignedInUserAndUndoRestoresIt()
        {
            Main.Run(() =>
            {
                // A price of 5000 from 20000 money should leave 15000 after the start step.
                var cmd = new AllianceExtendCmd(3, new AllianceExtension { Id = 1, Price = Resources.FromMoney(5000) });
                using (AppModel.EditUser())
                    Start(cmd);

                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(1001, user.Id);
                    Assert.Equal(15000, user.Resources.Raw.Money);
                }

                // Undo also needs an open edit context; it brings the money back from 15000 to
                // 20000.
                using (AppModel.EditUser())
                    ((IUserEditCmdQueueable)cmd).UndoImpl();

                using (var user = AppModel.ReadUser())
                    Assert.Equal(20000, user.Resources.Raw.Money);
            });
        }

        /// <summary>J17: a sector name is 1 to 15 characters without '#' or '№', and a refused
        /// name leaves the rename item unused.</summary>
        [Theory]
        [InlineData("SixteenCharsLong")]
        [InlineData("a#b")]
        [InlineData("a№b")]
        [InlineData("")]
        public void SectorRenameRefusesBadNamesBeforeTouchingTheUser(string name)
        {
            Main.Run(() =>
            {
                // The cases are 16 characters, a '#', a '№' and an empty name, each refused before
                // the user is touched.
                var cmd = new SetSectorNameCmd(name);
                using (AppModel.EditUser())
                    Assert.Throws<ClientLogicException>(() => Start(cmd));

                // The single bought entry shows that the rename item was not used.
                using (var user = AppModel.ReadUser())
                    Assert.Single(user.BlackMarket.BoughtItems);
            });
        }

        [Fact]
        public void NestedContextsFollowTheThreadRules()
        {
            Main.Run(() =>
            {
                using (AppModel.ReadUser())
                {
                    // A nested read on the same thread gives a context for the same user instead
                    // of waiting.
                    using (var nested = AppModel.ReadUserOrUseCurrent())
                        Assert.Equal(1001, nested.Id);

                    // Another thread neither nests nor waits: TryReadUser gives null while this one reads.
                    Assert.Null(Task.Run(() => AppModel.TryReadUser()).Result);
                }

                // Once the outer read is closed, another thread gets a context, which it disposes.
                Assert.True(Task.Run(() =>
                {
                    using (var user = AppModel.TryReadUser())
                        return user != null;
                }).Result);
            });
        }
    }
}
