using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    /// <summary>
    /// Carries no fields: its presence alone marks an item as SlotActivatorItems.
    /// </summary>
    public class SlotActivatorData
    {
    }
}
