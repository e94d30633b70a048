/*
 * Mail dialog form bound to the base MailDialogContext, reporting FormType.MailDialogForm and
 * adding nothing.
 */
using System;

using Assets.ViewModel.Base.Forms.MailDialog;
using Assets.ViewModel.Base;
using Assets.Views.Base;
using Assets.Views.Base.Common;

namespace Assets.Views.Nords.Forms.MaildDialog
{
	public class MailDialogForm : Form<MailDialogContext>
	{
		public override FormType Type
		{
			get { return FormType.MailDialogForm; }
		}
	}
}
