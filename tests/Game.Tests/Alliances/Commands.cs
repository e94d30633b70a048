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

        /// <summary>
        /// The members form's way out for the leader the player starts as: the lead handed to the deputy (1002),
        /// then the alliance left.
        /// </summary>
        public static void LeaveAlliance()
        {
            long id;
            Main.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.HasAlliance; });
            using (var user = AppModel.ReadUser()) id = user.Alliance.Id;
            Xunit.Assert.True(Ok(new ChangeRankCmd(1002, Assets.Model.Base.Gameplay.Alliances.Data.AllianceMemberRankId.Leader)));
            Xunit.Assert.True(Ok(new LeaveAllianceCmd(id)));
            using (var user = AppModel.ReadUser()) Xunit.Assert.Null(user.Alliance.UserAllianceId);
        }
    }
}
