using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Localization;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.Bank
{
    public class BankContext : FormContext<BankContext>
    {
        public readonly BoolProperty ShowSpecialOffer = new BoolProperty();
        public readonly BoolProperty ShowBanner = new BoolProperty();
        public readonly AggressivePackContext SpecialOffer = new AggressivePackContext();
        public readonly Collection<BankItem> BankItems = new Collection<BankItem>();
        public readonly Collection<AggressivePackContext> Items = new Collection<AggressivePackContext>();
        public readonly Collection<BlueLightItemContext> BlueLight = new Collection<BlueLightItemContext>();

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-bank-headerTitle");
        }

        protected override void Subscribe(UserReadContext user)
        {            
            Subscriber.Enable(user.Quests.AggressiveStatesChanged);
            Subscriber.Enable(AppModel.Payments.OnProductsChange);
            Subscriber.Enable(user.Quests.DiscountStatesChanged);
            Subscriber.Enable(user.Bluelight.OnChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            BankItems.Set(AppModel.Payments.GetVisibleProducts(user));
            if (AppModel.Settings.Features.AggressivePacks.Enabled)
            {
                Items.Set(user.Quests.GetFirstDepositStates().Select(item =>
                {
                    var context = new AggressivePackContext();
                    context.Set(user, UserRef.Make(user, item), false, MarkAsDirty);
                    return context;
                }));
            }

            BlueLight.Set(GlobalEventsHelper.GetBlueLightStates(user, false, MarkAsDirty));

            ShowBanner.Set(Items.Count == 0 && user.GlobalEvents.GiftDiscount == null && BlueLight.Count == 0);
            if (user.GlobalEvents.GiftDiscount == null)
            {
                ShowSpecialOffer.Set(false);
                return;
            }

            var userRef = new UserRef<QuestState>(user, user.GlobalEvents.GiftDiscount);
            var giftDiscount = userRef.Get(user);
            if (giftDiscount == null)
            {
                return;
            }

            var discount = AppModel.Payments.GetDiscountPackByOs(giftDiscount.DiscountItems);

            SpecialOffer.Set(user, UserRef.Make(user, user.GlobalEvents.GiftDiscount), false, null, discount, createdAsSpecialOffer: true);
            ShowSpecialOffer.Set(true);
        }
    }
}
