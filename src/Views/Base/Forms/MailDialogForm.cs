/*
 * Declares the mail dialog form view, bound to MailDialogContext, as FormType.MailDialogForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.MailDialog;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class MailDialogForm : Form<MailDialogContext>
	{
		public override FormType Type 
		{
			get { return FormType.MailDialogForm; }
		}
	}
}
