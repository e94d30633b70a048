/*
 * Form bound to NordsAnotherUserInfoContext, reporting FormType.AnotherUserInfoForm.
 */
using Assets.ViewModel.Nords.Forms.UserInfo;
using Assets.ViewModel.Base;
using Assets.Views.Base;
using Assets.Views.Base.Common;

namespace Assets.Views.Nords.Forms
{
	public class NordsAnotherUserInfoForm : Form<NordsAnotherUserInfoContext>
	{
		public override FormType Type
		{
			get { return FormType.AnotherUserInfoForm; }
		}
	}
}
