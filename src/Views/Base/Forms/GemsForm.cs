/*
 * Declares the gems form view, bound to GemsFormContext, as FormType.GemsForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Gems;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class GemsForm : Form<GemsFormContext>
	{
		public override FormType Type 
		{
			get { return FormType.GemsForm; }
		}
	}
}
