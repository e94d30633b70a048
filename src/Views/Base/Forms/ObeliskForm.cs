/*
 * Declares the internal obelisk form view, bound to ObeliskContext, as FormType.ObeliskForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Obelisk;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	internal class ObeliskForm : Form<ObeliskContext>
	{
		public override FormType Type 
		{
			get { return FormType.ObeliskForm; }
		}
	}
}
