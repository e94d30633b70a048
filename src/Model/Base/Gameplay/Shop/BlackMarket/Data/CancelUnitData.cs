/*
 * Empty payload: a non-null instance, with no earlier payload set, makes the item CancelUnitItems.
 */
using Assets.Model.Base.Gameplay.Common;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    public class CancelUnitData
    {
    }
}
