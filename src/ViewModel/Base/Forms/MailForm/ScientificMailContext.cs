/*
 * Scientific reports tab whose filter is kept per instance: Refresh reads the drop-down index into
 * ScientificType before the base Refresh calls SetReports, which lists the user's scientific
 * messages for that type.
 */
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;

namespace Assets.ViewModel.Base.Forms.MailForm
{
    /// <summary>
    /// Scientific reports tab; ScientificType is the filter the drop-down picked.
    /// </summary>
    public class ScientificMailContext : ReportsMailContext<ScientificReportItemContext>
    {
        public MailHelper.ScientificReportsTypes ScientificType { get; set; }

        protected override string[] Filters
        {
            get { return MailHelper.ScientificFilters; }
        }

        protected override void Refresh(UserReadContext user)
        {
            // The drop-down entries come from ScientificFilters, so the entry order is taken as
            // the enum order.
            ScientificType = (MailHelper.ScientificReportsTypes)DropDown.Index;
            base.Refresh(user);
        }

        protected override void SetReports(UserReadContext user)
        {
            Reports.Set(MailHelper.GetScientificMessagesList(user, ScientificType));
        }
    }
}
