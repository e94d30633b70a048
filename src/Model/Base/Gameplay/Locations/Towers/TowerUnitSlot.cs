/*
 * Serialized state of one tower unit slot, identified by its static slot id and optionally tied to
 * a user and an alliance.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Locations.Towers
{
    public class TowerUnitSlot
    {
        [JsonAttribute("i")]
        public int SlotId;

        [JsonAttribute("b")]
        public bool Bought;

        [JsonAttribute("uid")]
        public long? UserId;

        [JsonAttribute("aid")]
        public long? AllianceId;

        public TowerUnitSlot(int slotId, bool bought)
        {
            SlotId = slotId;
            Bought = bought;
        }

        public bool IsFree()
        {
            // A slot counts as free only once it is bought and while no user occupies it.
            return Bought && UserId == null;
        }
    }
}
