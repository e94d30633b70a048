/*
 * Defines game server command contracts. IGameCmd combines ICmd's tag with Execute and Abort from
 * IHttpCmd. It adds a request, a response, a settable Session number, an IgnoreSession flag and an
 * analytics category. IUserEditCmdQueueable is a separate contract with execute, undo and cancel
 * steps and a UI blocker flag.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.Model.Base.Network.HttpServer;

namespace Assets.Model.Base.Network.GameServer {
    public interface IGameCmd : ICmd, IHttpCmd {
        GameRequest Request { get; }
        GameResponse Response { get; }
        int Session { get; set; }
        bool IgnoreSession { get; }
        EventCategory Category { get; }
    }

    public interface IUserEditCmdQueueable {
        bool IsUiBlocker { get; }
        void ExecuteImpl();
        void UndoImpl();
        void CancelImpl();
    }
}
