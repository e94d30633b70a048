/*
 * Declares the building shop form view, bound to BuildingShopContext, as
 * FormType.BuildingShopForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.BuildingShop;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class BuildingShopForm : Form<BuildingShopContext>
	{
		public override FormType Type 
		{
			get { return FormType.BuildingShopForm; }
		}
	}
}
