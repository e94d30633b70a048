/*
 * Command center form bound to NordsCommandCenterContext, reporting FormType.CommandCenter.
 */
using Assets.ViewModel.Nords.Forms.CommandCenter;
using Assets.ViewModel.Base;
using Assets.Views.Base;
using Assets.Views.Base.Common;

namespace Assets.Views.Nords.Forms
{
	public class NordsCommandCenterForm : Form<NordsCommandCenterContext>
	{
		public override FormType Type
		{
			get { return FormType.CommandCenter; }
		}
	}
}
