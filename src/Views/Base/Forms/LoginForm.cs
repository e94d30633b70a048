/*
 * Declares the login form view, bound to LoginContext, as FormType.LoginForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Authorization;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class LoginForm : Form<LoginContext>
	{
		public override FormType Type 
		{
			get { return FormType.LoginForm; }
		}
	}
}
