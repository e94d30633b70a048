/*
 * Names a command's phases with explicit values 0, 1 and 2.
 */
namespace Assets.Model.Base.Network.GameServer.Utils {
    public enum CmdState {
        Inactive  = 0,
        Active    = 1,
        Finishing = 2
    }
}
