/*
 * Maps a prototype id to an int count under JSON key d; the class carries no logic.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
    #region UserQuestDataDiscount

    public class UserQuestDataDiscount
    {
        [JsonAttribute("d")]
        public Dictionary<int, int> DiscountsLeftByPrototypeId;
    }

    #endregion
}
