/*
 * Declares the current user info form view, bound to NordsUserInfoContext, as
 * FormType.CurrentUserInfoForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Nords.Forms.UserInfo;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class CurrentUserInfoForm : Form<NordsUserInfoContext>
	{
		public override FormType Type 
		{
			get { return FormType.CurrentUserInfoForm; }
		}
	}
}
