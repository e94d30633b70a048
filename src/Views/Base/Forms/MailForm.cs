/*
 * Form bound to MailContext whose only behavior is reporting the MailForm type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class MailForm : Form<MailContext>
	{
		public override FormType Type
		{
			get { return FormType.MailForm; }
		}
	}
}
