/*
 * Drives the tournament form. It builds one tab context per Tab value, hands the tournament quest
 * reference to each tab, and keeps form-level flags and help texts in step with the quest. The
 * form state carries the quest reference and the tab to open. Subscribe closes the form when the
 * state or the reference is missing; otherwise it sets help texts, title and tab inputs, and
 * subscribes to changes of that quest state. Refresh selects the requested tab and recomputes
 * which rating sections apply.
 */
using System;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    public class TournamentContext : FormContext<TournamentContext.State>
    {
        /// <summary>
        /// Declaration order matters. Tabs are created in Enum.GetValues order, and Refresh selects
        /// a tab by casting its value to an index, so Description is 0 and AllianceMembersRating is
        /// 3.
        /// </summary>
        public enum Tab
        {
            Description,
            PersonalRating,
            AllianceRating,
            AllianceMembersRating
        }

        public readonly TabsContext Tabs;

        public readonly BoolProperty UserPointsExistance = new BoolProperty();
        public readonly BoolProperty AlliancePointsExistance = new BoolProperty();
        public readonly BoolProperty AllianceMembersRankingActivity = new BoolProperty();

        public TournamentContext()
        {
            var tabTypes = (Tab[])Enum.GetValues(typeof (Tab));
            var tabContexts = new IContext[tabTypes.Length];
            for (var i = 0; i < tabTypes.Length; i++)
            {
                var tabType = tabTypes[i];
                // An unknown tab value yields null here; InitTabs uses OfType, which skips null
                // entries.
                tabContexts[i] = CreateContextByTab(tabType);
            }

            Tabs = new TabsContext(tabContexts);
        }

        protected override void Subscribe(UserReadContext user)
        {
            if (CurrentState == null || CurrentState.TournamentUserRef.IsNull)
            {
                AppViewModel.Forms.CloseSync();
                return;
            }

            CheckEmptyState();

            var questState = CurrentState.TournamentUserRef.Get(user);
            var quest = user.Quests[questState.QuestId];
            // Without a quest definition, the help texts, subscription, title and tab
            // initialisation are all skipped.
            if(quest == null)
                return;
            SetUpTournamentHelper(quest);
            Subscriber.Enable(user.Quests.QuestStateChanged, questState);

            TitleText.Set(quest.Name);
            // Every tab implementing ITournamentTabContext receives the same quest reference;
            // TournamentInfoContext, for example, only stores it and reads it in its own Refresh.
            InitTabs(user, CurrentState.TournamentUserRef);
        }

        protected void InitTabs(UserReadContext user, UserRef<QuestState> questStateRef)
        {
            if(questStateRef.IsNull)
                return;
            foreach (var context in Tabs.OfType<ITournamentTabContext>())
            {
                context.Set(user, questStateRef);
            }
        }

        protected override void Refresh(UserReadContext user)
        {
            if(CurrentState == null || CurrentState.TournamentUserRef.IsNull)
                return;

            // This runs on every refresh with a valid state, so each refresh sets the selected tab
            // back to TabToOpen.
            Tabs.Index = ((int) CurrentState.TabToOpen);

            var questState = CurrentState.TournamentUserRef.Get(user);
            var quest = user.Quests[questState.QuestId];
            if (quest == null)
                return;

            // These two flags only record whether the quest defines each bonus scale.
            UserPointsExistance.Set(quest.TournamentUserPointsBonuses != null);
            AlliancePointsExistance.Set(quest.TournamentAlliancePointsBonuses != null);
            // The members rating needs a user in an alliance, plus either alliance point bonuses
            // or an alliance-points-to-coefficient scale for this quest state.
            AllianceMembersRankingActivity.Set(user.Alliance != null && user.Alliance.HasAlliance &&
                                              (AlliancePointsExistance || TournamentHelper.GetAlliancePointsToBonusCoeffScale(quest, questState) != null)
                                              );

        }

        private void SetUpTournamentHelper(Quest quest)
        {
            // The result of GetTournamentType is shifted up by one before the cast, so the two
            // numberings are offset by one.
            var statType = (TournamentStatsType)(TournamentHelper.GetTournamentType(quest) + 1);
            var isMultiplierActive = quest.TournamentAlliancePointsToBonusCoeff != null || quest.TournamentPointsToBonusCoeff != null;
            var isAllianceTournament = quest.TournamentForAlliances;

            string localisation;
            string helpLocalisation;
            // The texts are chosen by priority: multiplier first, then alliance tournament, then
            // statistic type. A multiplier tournament therefore uses its own texts even when it is
            // also an alliance tournament.
            if (isMultiplierActive)
            {
                localisation = "controls-formHelper-tournamentForm-MultiplierTournament";
                helpLocalisation = "controls-formHelper-tournamentForm-MultiplierTournament_shortPart";
            }
            else if(isAllianceTournament)
            {
                localisation = "controls-formHelper-tournamentForm-AllianceTournament";
                helpLocalisation = "controls-formHelper-tournamentForm-LeagueTournament_shortPart";
            }
            else
            {
                switch (statType)
                {
                    case TournamentStatsType.PvP:
                    {
                        localisation = "controls-formHelper-tournamentForm-pvpTournament";
                        helpLocalisation = "controls-formHelper-tournamentForm-pvpTournament_shortPart";
                        break;
                    }
                    case TournamentStatsType.PvE:
                    {
                        localisation = "controls-formHelper-tournamentForm-pveTrainedTournament";
                        helpLocalisation = "controls-formHelper-tournamentForm-pveTrainedTournament_shortPart";
                        break;
                    }
                    case TournamentStatsType.ResourcesRobbed:
                    {
                        localisation = "controls-formHelper-tournamentForm-resourcesRobbedTournament";
                        helpLocalisation = "controls-formHelper-tournamentForm-resourcesRobbedTournament_shortPart";
                        break;
                    }
                    // Building and technology tournaments share the sector development texts.
                    case TournamentStatsType.BuildingsFinished:
                    case TournamentStatsType.TechnologiesFinished:
                    {
                        localisation = "controls-formHelper-tournamentForm-sectorDevelopmentTournament";
                        helpLocalisation = "controls-formHelper-tournamentForm-sectorDevelopmentTournament_shortPart";
                        break;
                    }
                    case TournamentStatsType.ExperienceGained:
                    {
                        localisation = "controls-formHelper-tournamentForm-experienceGainedTournament";
                        helpLocalisation = "controls-formHelper-tournamentForm-experienceGainedTournament_shortPart";
                        break;
                    }
                    case TournamentStatsType.TowerTroopsKilled:
                    {
                        localisation = "controls-formHelper-tournamentForm-towerTroopsKilledTournament";
                        helpLocalisation = "controls-formHelper-tournamentForm-towerTroopsKilledTournament_shortPart";
                        break;
                    }
                    case TournamentStatsType.TroopsTrained:
                    {
                        localisation = "controls-formHelper-tournamentForm-troopsTrainedTournament";
                        helpLocalisation = "controls-formHelper-tournamentForm-troopsTrainedTournament_shortPart";
                        break;
                    }

                    // Unmapped statistic types leave both texts empty.
                    default:
                    {
                        localisation = string.Empty;
                        helpLocalisation = string.Empty;
                        break;
                    }
                }
            }
            // The short-part key goes to HelpText and the full key to ExtraHelpText.
            HelpText.Set(helpLocalisation);
            ExtraHelpText.Set(localisation);
        }

        private static IContext CreateContextByTab(Tab tab)
        {
            switch (tab)
            {
                case Tab.Description:
                    return new TournamentInfoContext();
                case Tab.PersonalRating:
                    return new TournamentPersonalRatingsContext();
                case Tab.AllianceRating:
                    return new TournamentAllianceRatingsContext();
                case Tab.AllianceMembersRating:
                    return new TournamentAllianceMembersRatingContext();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Input passed when the form is opened; a null State or a null reference makes Subscribe
        /// close the form.
        /// </summary>
        public class State
        {
            public Tab TabToOpen;
            public UserRef<QuestState> TournamentUserRef;
        }
    }
}
