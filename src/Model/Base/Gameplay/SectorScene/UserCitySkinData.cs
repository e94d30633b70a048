/*
 * Holds the player's city skins: which were bought, which is in use and when the last one was
 * bought. It can merge in a fresh copy and compute a hash for comparing copies.
 */
using Json;
using System;
using System.Collections.Generic;


namespace Assets.Model.Base.Gameplay.SectorScene
{
    public class UserCitySkinData : IUpdatable<UserCitySkinData>
    {
        [Json("p")]
        public List<int> PurchasedSkinTypeIds;

        [Json("c")] 
        public int CurrentSkinTypeId;

        [Json("d")] 
        public DateTime LastPurchaseTime;
        
        /// <summary>
        /// Takes the list and time from other as they are; the list is shared with other, not
        /// copied. OnSkinChanged is raised only when UpdatableUtils.Update reports that the current
        /// skin id was updated.
        /// </summary>
        public void Update(UserEditContext user, UserCitySkinData other)
        {
            PurchasedSkinTypeIds = other.PurchasedSkinTypeIds;
            LastPurchaseTime = other.LastPurchaseTime;

            if (UpdatableUtils.Update(ref CurrentSkinTypeId, other.CurrentSkinTypeId))
            { 
                user.Sector.OnSkinChanged.Enqueue();
            }
        }

        public int CalcHash()
        {
            // Mixes fields by multiplying by 397 and XOR; unchecked lets the product wrap on
            // overflow. Example: skin 2 gives 794 before the date hash is mixed in.
            unchecked
            {
                var hash = CurrentSkinTypeId;
                hash = (hash * 397) ^ LastPurchaseTime.GetHashCode();
                hash = (hash * 397) ^ PurchasedSkinTypeIds.CalcHash(o => o);
                return hash;
            }
        }
    }
}
