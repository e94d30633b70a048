/*
 * Form bound to UnitShopContext whose only behavior is reporting the UnitShopForm type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.UnitShop;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class UnitShopForm : Form<UnitShopContext>
	{
		public override FormType Type
		{
			get { return FormType.UnitShopForm; }
		}
	}
}
