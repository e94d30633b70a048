/*
 * Declares the alliance statistics form view, bound to AllianceStatisticsContext, as
 * FormType.AllianceStatiscticsForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.AllianceStatistics;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class AllianceStatisticsForm : Form<AllianceStatisticsContext>
	{
		public override FormType Type 
		{
			get { return FormType.AllianceStatiscticsForm; }
		}
	}
}
