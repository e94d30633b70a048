namespace Assets.Model.Base.Gameplay.Caravans
{
    using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
    using Assets.Model.Base.Gameplay.Static.Data;

    /// <summary>
    /// Read-only view of the user's caravans: the boosts of their capacity, and of the extra
    /// favourite users sold beside them, with what the user has of each now.
    /// </summary>
    public class CaravansWrapperReadOnly
    {
        private readonly UserReadContext _user;

        public CaravansWrapperReadOnly(UserReadContext user)
        {
            _user = user;
        }

        /// <summary>
        /// The capacity boosts, read through this same view.
        /// </summary>
        public CaravansWrapperReadOnly Capacity
        {
            get { return this; }
        }

        /// <summary>
        /// The bonus the user has now of what the boost raises: the caravan capacity percent.
        /// </summary>
        public int GetCurrentBonusCount(CaravansCapacityBoostType boost)
        {
            return _user.ConstructionData.CaravanCapacityPercentBoost ?? 0;
        }

        /// <summary>
        /// The bonus the user has now of what the boost raises: the extra favourite users.
        /// </summary>
        public int GetCurrentBonusCount(ExtraFavoriteUsersBoostTypeId boost)
        {
            return _user.KnownUsers.ExtraFavoriteUsersCount;
        }

        /// <summary>
        /// The boost's price in proto crystals.
        /// </summary>
        public double GetIncreasePrice(CaravansCapacityBoostType boost)
        {
            return boost.Price.BlackCrystals;
        }

        public double GetFavoriteUsersIncreasePrice(ExtraFavoriteUsersBoostTypeId boost)
        {
            return ((ExtraFavoriteUsersBoostType)boost).Price.BlackCrystals;
        }
    }
}
