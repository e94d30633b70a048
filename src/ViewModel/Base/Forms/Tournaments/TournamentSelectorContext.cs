/*
 * Shows one form that gathers every current global event list: blue light items, discounts, gifts,
 * tournaments, alliance missions and temporary personal battle quests. Refresh rebuilds all six
 * collections whenever quest states, alliance missions or blue light change. When all six are
 * empty, the form closes itself. A CloseQuestContext is created in OnEnabled, used in each Refresh
 * and flushed in OnDisabled, so Refresh depends on OnEnabled having run first.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.GlobalEvents;
using Assets.ViewModel.Base.Forms.Quests;
using System;
using System.Linq;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    public class TournamentSelectorContext : FormContext
    {
        public readonly Collection<BlueLightItemContext> BlueLight = new Collection<BlueLightItemContext>();
        public readonly Collection<GlobalEventDiscountItemContext> Discounts = new Collection<GlobalEventDiscountItemContext>();
        public readonly Collection<GiftItemContext> Gifts = new Collection<GiftItemContext>();
        public readonly Collection<GlobalEventTournamentItemContext> Tournaments = new Collection<GlobalEventTournamentItemContext>();
        public readonly Collection<GlobalEventAllianceMissionItemContext> AllianceMissions = new Collection<GlobalEventAllianceMissionItemContext>();
        public readonly Collection<QuestItemContext> PersonalEvents = new Collection<QuestItemContext>();
        private CloseQuestContext _closeQuestsContext;

        public TournamentSelectorContext()
        {
        }

        protected override void Initialize(UserReadContext user)
        {
            // Both texts are given as localization keys.
            HelpText.Set("helperWizard-descriptions-globalEventsSelectorForm");
            TitleText.SetLocalizedValue("forms-globalEventSelector-title");
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Each of these events triggers Refresh.
            Subscriber.Enable(user.Quests.StatesChanged);
            Subscriber.Enable(user.Alliance.Missions.OnChanged);
            Subscriber.Enable(user.Bluelight.OnChanged);
        }

        protected override void OnEnabled()
        {
            // A new CloseQuestContext is made each time the form is enabled. It is shared by every
            // Refresh until OnDisabled flushes it.
            _closeQuestsContext = new CloseQuestContext();
        }

        protected override void OnDisabled()
        {
            _closeQuestsContext.Flush();
        }

        protected override void Refresh(UserReadContext user)
        {
            // MarkAsDirty is passed to the helpers as a callback, so they can request another
            // Refresh.
            BlueLight.Set(GlobalEventsHelper.GetBlueLightStates(user, true, new Action(MarkAsDirty)));
            // Discounts are sorted by their event state id value, smallest first.
            Discounts.Set(GlobalEventsHelper.GetStaticDiscountsList(user, new Action(MarkAsDirty)).OrderBy((GlobalEventDiscountItemContext d) => d.EventStateId.Value));
            Gifts.Set(GlobalEventsHelper.GetGiftsStates(user, new Action(MarkAsDirty)));
            Tournaments.Set(TournamentHelper.GetTournamentsList(user));
            AllianceMissions.Set(GlobalEventsHelper.GetAllianceMissionsContextList(user));
            // The personal event list receives the shared close context created in OnEnabled.
            PersonalEvents.Set(QuestsFilterHelper.GetTemporaryBattleQuestsContexts(user, _closeQuestsContext, 0));
            // If every list is empty, there is nothing to choose, so the form closes itself.
            if (BlueLight.Count == 0 && Discounts.Count == 0 && Gifts.Count == 0 && Tournaments.Count == 0 && AllianceMissions.Count == 0 && PersonalEvents.Count == 0)
            {
                OnCloseClick();
            }
        }
    }
}
