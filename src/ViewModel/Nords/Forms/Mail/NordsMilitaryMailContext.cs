/*
 * Nords military reports, which fill Reports with MilitaryReportItemContext items that MailHelper
 * builds for the current MilitaryType.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;

namespace Assets.ViewModel.Nords.Forms.Mail
{
    public class NordsMilitaryMailContext : MilitaryMailContext
    {
        public NordsMilitaryMailContext()
        {
        }

        protected override void SetReports(UserReadContext user)
        {
            // The localized time color code is handed to MailHelper together with the user and the
            // type.
            Reports.Set<MilitaryReportItemContext, BaseReportContext.Parameters>(user,
                MailHelper.GetMilitaryReports(user, MilitaryType, Localizer.Instance.Localize("controls-textColorCode-timeColor")));
        }
    }
}
