/*
 * Plain holder for a troop count, its current and initial price, and a free flag.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Forms.BlackMarket.Hospital
{
    public class HospitalTroopParams
    {
        public int Count;
        public double Price;
        public double InitialPrice;
        public bool Free;
    }
}
