/*
 * Empty payload: a non-null instance, with no earlier payload set, makes the item
 * SlotActivatorItems.
 */
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    public class SlotActivatorData
    {
    }
}
