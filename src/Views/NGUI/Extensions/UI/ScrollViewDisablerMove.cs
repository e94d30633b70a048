/*
 * Binds a boolean to a ScrollView's DisableMove, so true blocks MoveRelative on it and false
 * allows it.
 */
using Assets.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.UI
{
	[AddComponentMenu("Braredex/Scroll View Disbler Move")]
	public class ScrollViewDisablerMove : BooleanBinding
	{
		public ScrollView Scroll;

		protected override void ApplyNewValue(bool newValue)
		{
			Scroll.DisableMove = newValue;
		}
	}
}
