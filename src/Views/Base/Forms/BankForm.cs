/*
 * Declares the bank form view, bound to BankContext, as FormType.BankForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Bank;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class BankForm : Form<BankContext>
	{
		public override FormType Type 
		{
			get { return FormType.BankForm; }
		}
	}
}
