/*
 * Declares the command center form view, bound to CommandCenterContext, as FormType.CommandCenter.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.CommandCenter;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class CommandCenterForm : Form<CommandCenterContext>
	{
		public override FormType Type 
		{
			get { return FormType.CommandCenter; }
		}
	}
}
