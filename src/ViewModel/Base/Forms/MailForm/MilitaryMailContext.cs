using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;

namespace Assets.ViewModel.Base.Forms.MailForm
{
    /// <summary>
    /// Military reports tab. The chosen filter is static, so the battle result form steps through
    /// the same list the tab shows.
    /// </summary>
    public class MilitaryMailContext : ReportsMailContext<MilitaryReportItemContext>
    {
        public static MailHelper.MilitaryReportsTypes MilitaryType { get; private set; }

        protected override string[] Filters
        {
            get { return MailHelper.MilitaryFilters; }
        }

        protected override void Refresh(UserReadContext user)
        {
            MilitaryType = (MailHelper.MilitaryReportsTypes)DropDown.Index;
            base.Refresh(user);
        }

        protected override void SetReports(UserReadContext user)
        {
            Reports.Set<MilitaryReportItemContext, BaseReportContext.Parameters>(user,
                MailHelper.GetMilitaryReports(user, MilitaryType));
        }
    }
}
