/*
 * Mail form bound to NordsMailContext; it only gives FormType.MailForm as its type to the Form
 * base.
 */
using System;

using Assets.ViewModel.Base.Forms.MailDialog;
using Assets.ViewModel.Base;
using Assets.Views.Base;
using Assets.Views.Base.Common;

using Assets.ViewModel.Nords.Forms.Mail;

namespace Assets.Views.Nords.Forms.Mail
{
	public class NordsMailForm : Form<NordsMailContext>
	{
		public override FormType Type
		{
			get { return FormType.MailForm; }
		}
	}
}
