/*
 * Editable layer over the user's bluelight data that adds and removes obtained bonus ids on the
 * state stored for a given id. Both methods walk the same guard chain: data present, dictionary
 * present, id present, bonus list present. They return false at the first missing piece, so the
 * result tells the caller whether the list was touched.
 */
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Bluelight
{
    public class BluelightWrapper : BluelightWrapperReadOnly
    {
        public BluelightWrapper(User user): base(user)
        {
        }

        public bool RemoveBonus(long id, BlackMarketItemId bonusId)
        {
            if (!HasData)
            {
                return false;
            }

            if (BluelightData.BluelightByEventIds == null)
            {
                return false;
            }

            if (!BluelightData.BluelightByEventIds.ContainsKey(id))
            {
                return false;
            }

            var state = BluelightData.BluelightByEventIds[id];
            if (state.ObtainedBonusIds == null)
            {
                return false;
            }

            // List.Remove reports whether the id was found; if the list holds the id twice, only
            // the first occurrence is removed.
            return state.ObtainedBonusIds.Remove(bonusId);
        }

        public bool AddBonus(long id, BlackMarketItemId bonusId)
        {
            if (!HasData)
            {
                return false;
            }

            if (BluelightData.BluelightByEventIds == null)
            {
                return false;
            }

            if (!BluelightData.BluelightByEventIds.ContainsKey(id))
            {
                return false;
            }

            var state = BluelightData.BluelightByEventIds[id];
            if (state.ObtainedBonusIds == null)
            {
                return false;
            }

            // There is no duplicate check, so adding an id already in the list stores it a second
            // time; the result is true whenever the guards pass.
            state.ObtainedBonusIds.Add(bonusId);
            return true;
        }
    }
}
