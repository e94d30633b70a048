using Assets.ViewModel.Base.Controls;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Assets.Views.Base.Common 
{
    /// <summary>
    /// Adds no behaviour; binds BaseView to GameCenterServiceContext for scene use.
    /// </summary>
    public class GameCenterView : BaseView<GameCenterServiceContext>
    {
    }
}
