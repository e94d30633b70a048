/*
 * View bound to a StaticDiscountContext, adding nothing to BaseView's behaviour.
 */
using Assets.ViewModel.Base.Controls;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Controls
{
    public class DiscountBlockView : BaseView<StaticDiscountContext>
    {

    }
}
