/*
 * Declares the mail black list form view, bound to MailBlackListContext, as
 * FormType.MailBlackListForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.MailBlackList;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class MailBlackListForm : Form<MailBlackListContext>
	{
		public override FormType Type 
		{
			get { return FormType.MailBlackListForm; }
		}
	}
}
