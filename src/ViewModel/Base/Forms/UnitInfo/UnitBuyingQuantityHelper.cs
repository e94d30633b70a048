/*
 * Works out how many units a player can buy, given their resources and a unit price. The
 * construction-block variant adds a second cap from static data.
 */
using System.Collections.Generic;
using System.Linq;

using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.UnitInfo
{
    public static class UnitBuyingQuantityHelper
    {
        /// <summary>
        /// Each resource with a positive price gives holdings divided by price, truncated by the
        /// int cast, and the smallest quotient wins. For example, 1000 money at 300 and 50 titanite
        /// at 20 give 3 and 2, so the result is 2. A price with no positive field returns 0, and a
        /// negative minimum is clamped to 0.
        /// </summary>
        public static int CaltulateAvalaibelQuantity(Resources resources, Resources price)
        {
            List<int> res = new List<int>();
            if(price.GoldMoney > 0)
                res.Add((int)(resources.GoldMoney / price.GoldMoney));
            if(price.Money > 0)
                res.Add((int)(resources.Money / price.Money));
            if(price.Titanite > 0)
                res.Add((int)(resources.Titanite / price.Titanite));
            if(price.Uranium > 0)
                res.Add((int)(resources.Uranium / price.Uranium));
            if(price.Biochips > 0)
                res.Add((int)(resources.Biochips / price.Biochips));
            if(price.BlackCrystals > 0)
                res.Add((int)(resources.BlackCrystals / price.BlackCrystals));
            if(res.Count == 0)
                return 0;
            var min = res.Min();
            return min >= 0 ? min : 0;
        }

        /// <summary>
        /// Takes the lower of the affordable count and the number of construction blocks static
        /// data still allows this user to buy; for example, 5 affordable with 3 allowed gives 3. A
        /// negative result is clamped to 0.
        /// </summary>
        public static int CaltulateAvalaibelConstructionBlocksQuantity(UserReadContext user, Resources resources, Resources price)
        {
            var resourceP = CaltulateAvalaibelQuantity(resources, price);
            var constructionblockP = StaticData.Current.GetAvailableForBuyingConstructionBlocksQuantity(user);
            var min = System.Math.Min(resourceP, constructionblockP);
            return min >= 0 ? min : 0;
        }
    }
}
