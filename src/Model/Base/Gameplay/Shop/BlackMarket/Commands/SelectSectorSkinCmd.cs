/*
 * Sets the user's current sector skin id to a purchased skin, or to -1. Validate checks that the
 * id exists in static data and is among the user's purchases. PreEdit saves the current id and
 * sets the new one, and Undo restores the saved id. Both PreEdit and Undo queue the skin-changed
 * event.
 */
namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands
{
    using Assets.Model.Base.Common.Analytics;
    using Assets.Model.Base.Common.Errors;
    using Assets.Model.Base.Gameplay.SectorScene;
    using Assets.Model.Base.Gameplay.Static;
    using Assets.Model.Base.Gameplay.Users;
    using Assets.Model.Base.Network.GameServer;
    using System.Linq;


    public class SelectSectorSkinCmd : UserEditCmd<int, Void>
    {
        /// <summary>
        /// Skin id in use before PreEdit, restored by Undo.
        /// </summary>
        private int _sectorSkinType;

        public SelectSectorSkinCmd(int skinTypeId)
        {
            EventCategory = EventCategory.Shop;
            Init("SelectCitySkin", skinTypeId);
        }

        protected override void Validate(UserReadContext user, int skinTypeId)
        {
            // -1 is accepted without any lookup or ownership check.
            if (skinTypeId == -1)
                return;

            SectorSkinType type = StaticData.Current.SectorSkinTypes.SingleOrDefault(st => st.Id == skinTypeId);
            if (type == null)
                throw new ClientLogicException(ErrorCode.CitySkin_AlreadyPurchased, "Скин сектора не найден.");

            if (user.Sector.SkinData == null || !user.Sector.SkinData.PurchasedSkinTypeIds.Contains(skinTypeId))
                throw new ClientLogicException(ErrorCode.CitySkin_AlreadyPurchased, "Ты не купил этот скин.");
        }

        protected override void PreEdit(UserEditContext user, int skinTypeId)
        {
            _sectorSkinType = user.Sector.SkinData.CurrentSkinTypeId;
            // Any negative id is stored as -1, while ids of zero or more are stored as given.
            user.Sector.SkinData.CurrentSkinTypeId = skinTypeId >= 0 ? skinTypeId : -1;

            user.Sector.OnSkinChanged.Enqueue();
        }

        protected override bool Undo(UserEditContext user, int input)
        {
            user.Sector.SkinData.CurrentSkinTypeId = _sectorSkinType;
            user.Sector.OnSkinChanged.Enqueue();

            return false;
        }
    }
}
