/*
 * Lists every first deposit pack offer in one form. On each refresh it rebuilds the item list from
 * the user's current deposit states, and it closes the form when there are none. Refresh runs
 * again on aggressive quest state changes or product changes.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Bank;

namespace Assets.ViewModel.Base.Forms.AggressivePackItems
{
    public class AggressivePacksFormContext : FormContext<AggressivePacksFormContext>
    {
        public readonly Collection<AggressivePackContext> Items = new Collection<AggressivePackContext>();

        protected override void Initialize(UserReadContext user)
        {
            TitleText.Set(Localizer.Instance.Localize("forms-aggressivePacksForm-title"));
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.AggressiveStatesChanged);
            Subscriber.Enable(AppModel.Payments.OnProductsChange);
        }

        protected override void Refresh(UserReadContext user)
        {
            var states = user.Quests.GetFirstDepositStates();
            if (states.Count == 0)
            {
                AppViewModel.Forms.Close();
                return;
            }

            // Each refresh builds new AggressivePackContext items. MarkAsDirty is passed as each
            // item's callback, unlike the single pack form, which passes Close.
            Items.Set(
                states.Select(item =>
                {
                    var result = new AggressivePackContext();
                    result.Set(user, UserRef.Make(user, item), false, MarkAsDirty, null, false, false);
                    return result;
                })
            );
        }
    }
}
