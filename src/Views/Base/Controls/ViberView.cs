/*
 * Internal view bound to a ViberContext, with no behaviour beyond BaseView.
 */
using Assets.ViewModel.Base.Controls;
using Assets.Views.Base.Common;
using Assets.ViewModel;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    class ViberView : BaseView<ViberContext>
    {
    }
}
