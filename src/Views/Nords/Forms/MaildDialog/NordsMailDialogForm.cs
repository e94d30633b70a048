/*
 * Mail dialog form bound to NordsMailDialogContext; it reports FormType.MailDialogForm, the same
 * value MailDialogForm returns.
 */
using System;

using Assets.ViewModel.Base.Forms.MailDialog;
using Assets.ViewModel.Base;
using Assets.Views.Base;
using Assets.Views.Base.Common;

using Assets.ViewModel.Nords.Forms.MailDialog;

namespace Assets.Views.Nords.Forms.MaildDialog
{
	public class NordsMailDialogForm : Form<NordsMailDialogContext>
	{
		public override FormType Type
		{
			get { return FormType.MailDialogForm; }
		}
	}
}
