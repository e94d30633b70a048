/*
 * A view bound to MapPosContext that adds nothing to BaseView.
 */
using Assets.ViewModel.Base.Controls;
using UnityEngine;
using Assets.Views.Base.Common;

namespace Assets.Views.NGUI.Controls
{
    public class MapPosView : BaseView<MapPosContext> 
    {
     
 
 }
}
