/*
 * Sets the report's day format from a localized colour-code string, then passes the parameters to
 * the report item and marks it as read. Whether a battle can be shown is decided entirely by
 * BattleResultHelper.BattleCanBeShown.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;

namespace Assets.ViewModel.Nords.Forms.BattleResultForm
{
    public class NordsBattleResultContext : BattleResultContext
    {
        protected override void SetReportItem(Model.Base.Gameplay.UserReadContext user, BaseReportContext.Parameters parameters)
        {
            parameters.DayFormat = Localizer.Instance.Localize("controls-textColorCode-timeColor");

            ReportItemContext.Set(user, parameters);
            ReportItemContext.IsRead.Set(true);
        }

        protected override bool CheckIfBattleCanBeShown(BattleResult br)
        {
            return BattleResultHelper.BattleCanBeShown(br);
        }
    }
}
