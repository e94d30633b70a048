/*
 * Free resurrection reuses the whole shared resurrection flow and only points it at the user's
 * free losses, reading and writing Troops.FreeLosses and RawFreeLosses.
 */
namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands
{
    using Assets.Model.Base.Gameplay.Troops;
    using Assets.Model.Base.Gameplay.Users;
    using System.Collections.Generic;

    public class BuyFreeResurrectionCmd : ResurrectionCmd
    {
        public BuyFreeResurrectionCmd(Troops troops) : base("BuyFreeResurrection", troops)
        { }

        /// <summary>
        /// Supplies the list that the base class trims in PreEdit before it replaces the raw free
        /// losses.
        /// </summary>
        protected override List<TroopsLosses> GetLosses(UserReadContext user)
        {
            return user.Troops.FreeLosses;
        }

        protected override List<TroopsLosses> GetRawLosses(UserReadContext user)
        {
            return user.Troops.RawFreeLosses;
        }

        protected override void SetRawLosses(UserEditContext user, List<TroopsLosses> losses)
        {
            user.Troops.RawFreeLosses = losses;
        }
    }
}
