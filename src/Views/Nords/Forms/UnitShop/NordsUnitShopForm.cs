/*
 * Unit shop form view over NordsUnitShopContext; its only own member reports FormType.UnitShopForm
 * as its type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Nords.Forms.UnitShop;
using Assets.Views.Base.Common;

namespace Assets.Views.Nords.Forms.UnitShop
{
    public class NordsUnitShopForm : Form<NordsUnitShopContext>
    {
        public override FormType Type { get { return FormType.UnitShopForm; } }
    }
}
