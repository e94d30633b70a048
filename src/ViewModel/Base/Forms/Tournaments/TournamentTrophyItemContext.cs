/*
 * Shows one reward item as a trophy, in one of two modes. Earned mode shows the bonus actually
 * reached. Otherwise it shows progress: the current trophy, a text for the step, and up to three
 * upcoming steps. The constructor does all the setup from Params and returns early when data is
 * missing, so some properties stay at their defaults. The group that owns the item registers
 * handlers through the Add methods. OnClick fires them, clearing the group's selection first and
 * then reporting BonusId.
 */
using System;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.Questinfo;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    public class TournamentTrophyItemContext : SimpleContext
    {
        /// <summary>
        /// This caps how many step rows TrophyStepsList can show.
        /// </summary>
        private const int MaxBonusStepsAmount = 3;

        public readonly VariableContext<TrophyItemRegularContext> Trophy;
        public readonly Collection<TournamentTrophyStepContext> TrophyStepsList;
        public readonly BoolProperty GroupFrameVisibility;
        public readonly BoolProperty IsSelected;
        public readonly BoolProperty IsFirstInOptionalGroup;
        public readonly IntProperty TournamentTrophyTypeId;
        public readonly IntProperty TroopsGroupKindId;
        public readonly IntProperty TrophyScaleTypeId;
        public readonly DoubleProperty BonusCoefficient;
        public readonly StringProperty StepsText;
        /// <summary>
        /// BonusId is assigned only in earned mode. In progress mode it stays at its default of 0,
        /// and OnClick reports that value.
        /// </summary>
        public int BonusId { get; private set; }

        public TournamentTrophyItemContext(UserReadContext user, TournamentTrophyItemContext.Params data)
        {
            // Every property is created before the early returns, so bindings always have an
            // object, even for an item that has no steps.
            this.Trophy = new VariableContext<TrophyItemRegularContext>();
            this.TrophyStepsList = new Collection<TournamentTrophyStepContext>();
            this.GroupFrameVisibility = new BoolProperty();
            this.IsSelected = new BoolProperty();
            this.IsFirstInOptionalGroup = new BoolProperty();
            this.TournamentTrophyTypeId = new IntProperty();
            this.TroopsGroupKindId = new IntProperty();
            this.TrophyScaleTypeId = new IntProperty();
            this.BonusCoefficient = new DoubleProperty();
            this.StepsText = new StringProperty();
            if (data.TournamentRewardItem == null || data.TournamentRewardItem.Steps.Count == 0)
                return;
            int stepIndex;
            QuestBonuses result;
            // result is the bonus reached at the collected points and may be null; stepIndex is the
            // index of the step being worked towards.
            TournamentRewardHelper.GetCurrentRewardItem(data.TournamentRewardItem, data.CollectedPoints, out result, out stepIndex);
            TrophyItemRegularContext itemRegularContext = new TrophyItemRegularContext();
            Parameters recentTrophyItemContext;
            if (data.IsEarnedTrophy)
            {
                // Earned mode needs a reached bonus, and it shows the first trophy context built
                // from that bonus.
                if (result == null)
                    return;
                this.BonusId = result.BonusesId;
                recentTrophyItemContext = TrophiesHelper.GetTrophyItemContexts(user, result, new TrophiesHelper.MakerParams()).FirstOrDefault();
                if (recentTrophyItemContext == null)
                    return;
                itemRegularContext.Set(user, recentTrophyItemContext);
                this.IsSelected.Set(data.IsSelected);
                this.TroopsGroupKindId.Set((int)itemRegularContext.TroopKindId);
            }
            else
            {
                recentTrophyItemContext = TournamentRewardHelper.GetCurrentGeneralInfoTrophy(user, data.TournamentRewardItem, result);
                if (recentTrophyItemContext == null)
                    return;
                itemRegularContext.Set(user, recentTrophyItemContext);
                // If no step has been reached yet, the displayed value is forced to 0, while the
                // trophy still appears.
                if (result == null)
                    itemRegularContext.Value.Set(0);
                // A scale coefficient above 1.0 gives type 0, and anything else gives type 1. For
                // example, 1.5 gives 0, and 1.0 gives 1.
                this.TrophyScaleTypeId.Set(data.BonusScaleCoef > 1.0 ? 0 : 1);
                bool checkAllStepsComplated = TournamentRewardHelper.CheckAllStepsComplated(data.TournamentRewardItem, data.CollectedPoints);
                // The step text uses stepIndex - 1, for example stepIndex 2 shows step 1 of the total.
                this.StepsText.Set(TournamentRewardHelper.GetStepText(stepIndex - 1, data.TournamentRewardItem.Steps.Count, checkAllStepsComplated));
                // Once every step is complete, the steps list is set from null. Otherwise the list
                // starts at stepIndex and is cut to MaxBonusStepsAmount entries.
                this.TrophyStepsList.Set(user, !checkAllStepsComplated ? TournamentRewardHelper.GetTrophyStepsParams(data.TournamentRewardItem, data.CollectedPoints, stepIndex, data.BonusScaleCoef).Take(MaxBonusStepsAmount) : null);
                this.BonusCoefficient.Set(data.BonusScaleCoef);
            }
            // Trophy is set only when no branch returned early.
            this.Trophy.SetValue(itemRegularContext);
            this.TournamentTrophyTypeId.Set(!data.IsOptionalTrophy ? 0 : 1);
            this.IsFirstInOptionalGroup.Set(data.IsFirstInOptionalGroup);
        }

        public event Action<int> OnSelectBonus;

        public event Action OnHighlight;

        /// <summary>
        /// Both Add methods return this, so handlers can be chained as the group does.
        /// </summary>
        public TournamentTrophyItemContext AddOnSelectBonusHandler(Action<int> handler)
        {
            this.OnSelectBonus += handler;
            return this;
        }

        public TournamentTrophyItemContext AddOnHighlightHandler(Action handler)
        {
            this.OnHighlight += handler;
            return this;
        }

        public void UnSelect()
        {
            this.IsSelected.Set(false);
        }

        /// <summary>
        /// Highlight runs before IsSelected is set. The group's handler clears every item,
        /// including this one, so this order leaves only the clicked item selected.
        /// </summary>
        public void OnClick()
        {
            if (this.OnHighlight != null)
                this.OnHighlight();
            this.IsSelected.Set(true);
            if (this.OnSelectBonus == null)
                return;
            this.OnSelectBonus(this.BonusId);
        }

        public struct Params
        {
            public TournamentReward.Item TournamentRewardItem;
            public double BonusScaleCoef;
            public long CollectedPoints;
            public bool IsOptionalTrophy;
            public bool IsEarnedTrophy;
            public bool IsSelected;
            public bool IsFirstInOptionalGroup;
        }
    }
}
