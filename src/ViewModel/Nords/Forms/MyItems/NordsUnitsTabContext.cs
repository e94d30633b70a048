using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.MyItems;
using Assets.ViewModel.Nords.Forms.BlackMarket.Boosts;

namespace Assets.ViewModel.Nords.Forms.MyItems
{
    internal class NordsUnitsTabContext : UnitsItemsTabContext
    {
        #region Protected Methods

        /// <summary>
        ///     Обработчик заполнения контекста данными пользователя.
        ///     Здесь используются закэшированные данные из <paramref name="user" />.
        /// </summary>
        /// <param name="user">Объект, содержащий данные пользователя.</param>
        protected override void FillData(UserReadContext user)
        {
            base.FillData(user);
            // While movement boosts are disabled, the sending-troops collection keeps whatever the
            // base fill set.
            if (AppModel.Settings.Features.MovementBoostsEnabled)
            {
                SendingTroopsBoostItemsCollection
                .GetSetter(GetBoostsSendingTroopsList(user))
                .Set<NordsBlackMarketBoostItemContext>();
            }
        }

        #endregion
    }
}
