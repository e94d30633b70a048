/*
 * Sends GetClustersInfo with no input or output body; the caller decides whether error popups may
 * appear.
 */
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Login.Commands
{
    public class GetClustersInfoCmd : BaseAuthExtCmd<Void, Void>
    {
        public GetClustersInfoCmd(bool allowErrorPopup) : base("GetClustersInfo", allowErrorPopup)
        {
        }
    }
}
