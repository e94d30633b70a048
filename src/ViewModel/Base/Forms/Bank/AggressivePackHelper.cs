using System.Collections.Generic;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.ViewModel.Base.Forms.Bank
{
    public static class AggressivePackHelper
    {
        public class TrophyWeightsComparer : IComparer<Parameters>
        {
            public int Compare(Parameters x, Parameters y)
            {
                return y.Weight.CompareTo(x.Weight);
            }
        }
    }
}
