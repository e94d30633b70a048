/*
 * Press handler extended with a Vector2 drag event and a switch that enables dragging.
 */
using System;
using UnityEngine;

namespace Assets.Views.Base.Common.Buttons
{
	public interface IDragHandler : IPressHandler
	{
		event Action<Vector2> Draged;
		bool DragEnabled { get; set; }
	}
}
