/*
 * Supplies the social filter names for the drop-down and fills the report list with the user's
 * social reports of the chosen type.
 */
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;

namespace Assets.ViewModel.Base.Forms.MailForm
{
    /// <summary>
    /// Trade and diplomatic reports tab; the drop-down index is the SocialReportsTypes value.
    /// </summary>
    public class SocialMailContext : ReportsMailContext<SocialReportItemContext>
    {
        protected override string[] Filters
        {
            get { return MailHelper.SocialFilters; }
        }

        protected override void SetReports(UserReadContext user)
        {
            // Unlike the military tab, no static copy of the filter is kept; the drop-down is read
            // each time the reports are set.
            Reports.Set(MailHelper.GetSocialReports(user, (MailHelper.SocialReportsTypes)DropDown.Index));
        }
    }
}
