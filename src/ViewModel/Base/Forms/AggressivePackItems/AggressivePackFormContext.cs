/*
 * Drives the form for a single first deposit pack offer. Each refresh picks the quest state to
 * show and checks that it is still opened and not completed. It then either closes the form or
 * fills the embedded AggressivePackContext, passing Close as the callback. Refresh runs again when
 * quest states or payment products change.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Forms.Bank;

namespace Assets.ViewModel.Base.Forms.AggressivePackItems
{
    public class AggressivePackFormContext : FormContext<AggressivePackFormContext.State>
    {
        public readonly AggressivePackContext AggressivePack = new AggressivePackContext();

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-aggressivePackForm-title");
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.StatesChanged);
            Subscriber.Enable(AppModel.Payments.OnProductsChange);
        }

        protected override void Refresh(UserReadContext user)
        {
            CanGoBack.Set(CurrentState.ShowBackButton);
            // A reference given in the state takes precedence; without one, the user's first
            // deposit state is used, and that may be null.
            var state = !CurrentState.QuestStateRef.IsNull
                ? CurrentState.QuestStateRef.Get(user)
                : user.Quests.GetFirstDepositState();

            var openState = state == null
                ? null
                : user.Quests.OpenedStates.FirstOrDefault(s => s.QuestId == state.QuestId);

            // The form closes itself when there is no state, when the quest is completed, or when
            // the quest is no longer among the opened states.
            if (state == null || state.StateId == QuestStateId.Completed || openState == null)
                AppViewModel.Forms.CloseSync();
            else
                AggressivePack.Set(user, UserRef.Make(user, state), true, AppViewModel.Forms.Close,
                    CurrentState.Discount, createdAsSpecialOffer: CurrentState.CreatedAsSpecialOffer);
        }

        public class State
        {
            public QuestDepositDiscount Discount;
            public UserRef<QuestState> QuestStateRef;
            public bool ShowBackButton;
            public bool CreatedAsSpecialOffer;
        }
    }
}
