using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Static.StaticTypes.Localization;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class ConstructionWorkerHelper
    {
        /// <summary>
        /// Sums the owned count of every additional-worker item id in the static data. The result
        /// is false when none are owned or no ids are listed.
        /// </summary>
        private static bool HaveAdditionalWorkerItems(UserReadContext user)
        {
            var countOfAddiditionalWorkerItems = 0;
            foreach(var id in StaticData.Current.BlackMarketData.AdditionalWorkersIds)
                countOfAddiditionalWorkerItems += user.BlackMarket.GetItemsCount(id);
            return countOfAddiditionalWorkerItems > 0;
        }
    }
}
