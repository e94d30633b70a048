/*
 * Declares the first intro form view, bound to FirstIntroContext, as FormType.FirstIntroForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class FirstIntroForm : Form<FirstIntroContext>
	{
		public override FormType Type 
		{
			get { return FormType.FirstIntroForm; }
		}
	}
}
