/*
 * Declares the other-user info form view, bound to AnotherUserInfoContext, as
 * FormType.AnotherUserInfoForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.UserInfo;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class AnotherUserInfoForm : Form<AnotherUserInfoContext>
	{
		public override FormType Type 
		{
			get { return FormType.AnotherUserInfoForm; }
		}
	}
}
