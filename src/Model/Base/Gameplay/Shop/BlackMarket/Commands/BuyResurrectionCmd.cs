/*
 * Paid resurrection of lost troops, adding a resource price, computed by the shop for the
 * requested troops, around the shared resurrection flow. The price is charged before the base
 * PreEdit runs. It is corrected in Edit when the result reports a different price, and refunded in
 * Undo before the base restores troops and losses.
 */
namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands
{
    using Assets.Model.Base.Common.Errors;
    using Assets.Model.Base.Gameplay.Common;
    using Assets.Model.Base.Gameplay.Troops;
    using Assets.Model.Base.Gameplay.Users;
    using System.Collections.Generic;


    public class BuyResurrectionCmd : ResurrectionCmd
    {
        /// <summary>
        /// Set by Validate and relied on by PreEdit, Edit and Undo.
        /// </summary>
        private Resources _price;

        public BuyResurrectionCmd(Troops troops) : base("BuyResurrection", troops)
        {
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            _price = user.Shop.GetResurrectionPrice(input.Troops);
            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to resurrect troops");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            //warning! take back resources first to allow to pay with resources obtained on resurrection
            user.Resources.Substract(_price);

            base.PreEdit(user, input);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // When the reported price differs, the charged price minus the reported one is added
            // back; for example, 100 charged and 80 reported returns 20.
            if (_price.NotEquals(output.Price))
                user.Resources.Add(_price.Substract(output.Price));

            base.Edit(user, input, output);
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            user.Resources.Add(_price);

            // Refunds first, then lets the base class take the troops back and restore the
            // previous losses.
            return base.Undo(user, input);
        }

        protected override List<TroopsLosses> GetLosses(UserReadContext user)
        {
            return user.Troops.Losses;
        }

        protected override List<TroopsLosses> GetRawLosses(UserReadContext user)
        {
            return user.Troops.RawLosses;
        }

        protected override void SetRawLosses(UserEditContext user, List<TroopsLosses> losses)
        {
            user.Troops.RawLosses = losses;
        }
    }
}
