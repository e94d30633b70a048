/*
 * View bound to a ViberActiveUserContext, with no behaviour beyond BaseView.
 */
using Assets.ViewModel.Base.Controls;
using Assets.Views.Base.Common;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    public class ViberActiveUserView : BaseView<ViberActiveUserContext>
    {
    }
}
