using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Network.GameServer;

namespace Game.Tests
{
    /// <summary>Runs the program's commands as its contexts do, on the main thread, until they finish.</summary>
    internal static class Commands
    {
        /// <summary>Runs the body as Main.AtServer does.</summary>
        public static void AtServer(System.Action body)
        {
            Main.AtServer(port => body());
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
