/*
 * Declares the mail friends form view, bound to MailFriendsContext, as FormType.MailFriendsForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.MailFriends;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class MailFriendsForm : Form<MailFriendsContext>
	{
		public override FormType Type 
		{
			get { return FormType.MailFriendsForm; }
		}
	}
}
