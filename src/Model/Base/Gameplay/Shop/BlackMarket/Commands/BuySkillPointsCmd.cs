/*
 * Buys skill points for black crystals. The total price is fixed once in the constructor, and the
 * same count goes into the input. Validate checks that one amount, PreEdit charges it, and Undo
 * refunds it, while PreEdit adds the points and Undo takes back the same number.
 */
namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands
{
    using Assets.Model.Base.Common.Analytics;
    using Assets.Model.Base.Common.Errors;
    using Assets.Model.Base.Gameplay.Common;
    using Assets.Model.Base.Gameplay.Static;
    using Assets.Model.Base.Gameplay.Users;
    using Assets.Model.Base.Network.GameServer;


    public class BuySkillPointsCmd : UserEditCmd<int, Void>
    {
        private readonly Resources _price;

        public BuySkillPointsCmd(int count = 1)
        {
            // Price per point times count; for example, 50 per point and a count of 3 gives 150
            // black crystals, and the default count of 1 gives the unit price.
            _price = Resources.FromBlackCrystals(StaticData.Current.BlackMarketData.SkillPointBlackCrystalPrice * count);

            EventCategory = EventCategory.Shop;
            Init("BlackMarket.BuySkillPoints", count);
        }

        protected override void Validate(UserReadContext user, int count)
        {
            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to buy offer");
        }

        protected override void PreEdit(UserEditContext user, int count)
        {
            user.Resources.Substract(_price);
            user.Skills.Points += count;
        }

        protected override void Edit(UserEditContext user, int input, Void output)
        {
            Notify(user, input);
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, int input, Void output)
        {
            Notify(user, input);
        }

        protected override bool Undo(UserEditContext user, int count)
        {
            user.Resources.Add(_price);
            // Takes back exactly the points PreEdit added, from whatever the total is at that
            // moment.
            user.Skills.Points -= count;

            return false;
        }
        
        private void Notify(UserEditContext user, int input)
        {
            user.Notifications.BlackMarketSkillPoinsBought();
        }
    }
}
