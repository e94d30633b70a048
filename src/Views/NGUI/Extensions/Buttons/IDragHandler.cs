/*
 * A press handler that also raises a drag event with a Vector2 and has a settable flag that
 * enables dragging.
 */
using Assets.Views.NGUI.Extensions.Buttons;
using System;
using UnityEngine;


namespace Assets.Views.NGUI.Extensions.Buttons 
{
    public interface IDragHandler : IPressHandler
    {
        event Action<Vector2> Draged;

        bool DragEnabled { get; set; }
    }
}
