/*
 * A base view bound to a MapPosContext that adds nothing of its own.
 */
using Assets.ViewModel.Base.Controls;
using Assets.Views.Base.Common;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    public class MapPosView : BaseView<MapPosContext>
    {
    }
}
