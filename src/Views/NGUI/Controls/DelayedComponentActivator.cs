/*
 * Enables Component at the chosen moment, or disables it when Disable is set.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
	public class DelayedComponentActivator : DelayedAction
	{
		public MonoBehaviour Component;
		public bool Disable;

	    public override void Action()
	    {
	        Component.enabled = !Disable;
	    }
	}
}
