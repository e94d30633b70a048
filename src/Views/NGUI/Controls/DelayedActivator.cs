/*
 * Sets each assigned, non-destroyed Targets object active, or inactive when Disable is set, when
 * the inherited moment comes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace  Assets.Views.NGUI.Controls
{
	public class DelayedActivator : DelayedAction
	{
		public List<GameObject> Targets;
		public bool Disable;

	    public override void Action()
		{
			if (Targets == null)
				return;

			// The Where filter uses Unity's object truthiness, skipping null and destroyed
			// entries.
			foreach (GameObject target in Targets.Where(o => o))
				target.SetActive(!Disable);
		}
	}
}
