/*
 * Declares the bunker form view, bound to BunkerContext, as FormType.BunkerForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Bunker;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class BunkerForm : Form<BunkerContext>
	{
		public override FormType Type 
		{
			get { return FormType.BunkerForm; }
		}
	}
}
