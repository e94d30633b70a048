using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.MyItems;

namespace Assets.ViewModel.Nords.Forms.MyItems
{
    /// <summary>
    /// My items form, where each tab factory returns the context for that tab.
    /// </summary>
    internal class NordsMyItemsContext : MyItemsBaseContext
    {
        #region Private Methods

        /// <summary>
        ///     Метод, создающий контекст вкладки "Разное"
        /// </summary>
        /// <returns>Контекст вкладки "Разное"</returns>
        protected override ITabContext<Categories> CreateMiscTab()
        {
            // This client's misc tab, which adds inventory keys and its own boost items.
            return new NordsMiscTabContext();
        }

        /// <summary>
        ///     Метод, создающий контекст вкладки "Юниты"
        /// </summary>
        /// <returns>Контекст вкладки "Юниты"</returns>
        protected override ITabContext<Categories> CreateUnitsTab()
        {
            // This client's units tab, with movement boosts depending on a feature flag.
            return new NordsUnitsTabContext();
        }

        /// <summary>
        ///     Метод, создающий контекст вкладки "Сектор"
        /// </summary>
        /// <returns>Контекст вкладки "Сектор"</returns>
        protected override ITabContext<Categories> CreateSectorTab()
        {
            return new SectorItemsTabContext();
        }

        /// <summary>
        ///     Метод, создающий контекст вкладки "Активные"
        /// </summary>
        /// <returns>Контекст вкладки "Активные"</returns>
        protected override ITabContext<Categories> CreateActiveTab()
        {
            return new ActiveItemsTabContext();
        }

        /// <summary>
        ///     Метод, создающий контекст вкладки "Ресурсы"
        /// </summary>
        /// <returns>Контекст вкладки "Ресурсы"</returns>
        protected override ITabContext<Categories> CreateResourcesTab()
        {
            return new ResourcesItemsTabContext();
        }

        #endregion
    }
}
