/*
 * Fills one progress step row for a tournament trophy. It shows the required and collected points
 * formatted with FormatNumber, a completion percent while the step is unreached, a flag for the
 * current step, and a trophy built from the step's bonuses. If Bonuses is null, nothing is set.
 */
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.Model.Base.Gameplay.Quests.Data;
using System.Linq;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    public class TournamentTrophyStepContext : SimpleContext, ISettableContext2<TournamentTrophyStepContext.Params>
    {
        public readonly StringProperty CollectedPointsAmount = new StringProperty();
        public readonly FloatProperty CollectedPointsPercent = new FloatProperty();
        public readonly BoolProperty IsCurrentStep = new BoolProperty();
        public readonly IntProperty TrophyScaleTypeId = new IntProperty();
        public readonly StringProperty RequiredPointsAmount = new StringProperty();
        public readonly StringProperty CurrentPointsAmount = new StringProperty();
        public readonly VariableContext<TrophyStepItemContext> Trophy = new VariableContext<TrophyStepItemContext>();

        public TournamentTrophyStepContext()
        {
        }

        public void Set(UserReadContext user, Params data)
        {
            // With no bonuses there is no trophy to show, so the row keeps its default values.
            if (data.Bonuses == null)
            {
                return;
            }
            // This uses the same scale rule as TournamentTrophyItemContext: a coefficient above
            // 1.0 gives 0, and anything else gives 1.
            TrophyScaleTypeId.Set((data.BonusScaleCoef > 1.0) ? 0 : 1);
            IsCurrentStep.Set(data.IsCurrentStep);
            // Whether the step counts as received is decided by the helper from collected and
            // required points. This flag then picks both the points string and whether a percent
            // is written.
            bool isRewardReceived = GlobalEventsHelper.IsRewardReceived(data.CollectedPoints, data.RequiredPoints);
            CollectedPointsAmount.Set(GlobalEventsHelper.GetCollectedPointsString(isRewardReceived, data.CollectedPoints, data.RequiredPoints));
            RequiredPointsAmount.Set(FormatHelper.FormatNumber(data.RequiredPoints, 1000));
            // The current points text is empty unless the collected points are positive. For
            // example, 0 gives an empty string.
            CurrentPointsAmount.Set((data.CollectedPoints > 0L) ? FormatHelper.FormatNumber(data.CollectedPoints, 1000) : string.Empty);
            // CollectedPointsPercent is written only for an unreached step. For a received step,
            // it keeps whatever value it held before.
            if (!isRewardReceived)
            {
                CollectedPointsPercent.Set(GlobalEventsHelper.GetCollectedPointsPercent(data.CollectedPoints, data.RequiredPoints));
            }
            TrophyStepItemContext value = new TrophyStepItemContext();
            // Only the first trophy context built from the bonuses is shown, with value formatting
            // turned on.
            value.Set(user, TrophiesHelper.GetTrophyItemContexts(user, data.Bonuses, new TrophiesHelper.MakerParams
            {
                ValueFormatRequired = true
            }).FirstOrDefault());
            Trophy.SetValue(value);
        }

        public class Params
        {
            public QuestBonuses Bonuses;

            public double BonusScaleCoef;

            public long CollectedPoints;

            public long RequiredPoints;

            public bool IsCurrentStep;
        }
    }
}
