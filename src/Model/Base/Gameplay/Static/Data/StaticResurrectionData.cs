/*
 * Numbers for troop resurrection and its price calculation, read from JSON. The class only stores
 * them. The code that reads these fields decides how the ratios, discount bounds and gold
 * thresholds combine.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticResurrectionData
    {
        /// <summary>
        /// A double, so the day limit can be fractional.
        /// </summary>
        [JsonAttribute("d")]
        public double TroopsResurrectionDaysLimit;

        /// <summary>
        /// The percent fields are ints, so they can hold only whole percentages.
        /// </summary>
        [JsonAttribute("l")]
        public int LossesResurrectionPercents;

        [JsonAttribute("p")]
        public int BlackMarketPriceResurrectionPercents;

        [JsonAttribute("i")]
        public int PriceCalcDiscountMin;

        [JsonAttribute("a")]
        public int PriceCalcDiscountMax;

        [JsonAttribute("q")]
        public int PriceCalcRatioA1;

        [JsonAttribute("r")]
        public int PriceCalcRatioA2;

        [JsonAttribute("m")]
        public int PriceCalcRatioC1;

        [JsonAttribute("n")]
        public int PriceCalcRatioC2;

        [JsonAttribute("o")]
        public int PriceCalcRatioB1;

        [JsonAttribute("t")]
        public int PriceCalcRatioB2;

        [JsonAttribute("x")]
        public int GoldMoneyForMinDiscount;

        [JsonAttribute("y")]
        public int GoldMoneyForAverageDiscount;

        [JsonAttribute("z")]
        public int GoldMoneyForMaxDiscount;

        [JsonAttribute("s")]
        public int StaticDiscount;
    }
}
