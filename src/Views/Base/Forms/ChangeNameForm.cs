/*
 * Declares the change name form view, bound to ChangeNameFormContext, as FormType.ChangeNameForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.UserInfo;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class ChangeNameForm : Form<ChangeNameFormContext>
	{
		public override FormType Type 
		{
			get { return FormType.ChangeNameForm; }
		}
	}
}
