/*
 * Timeline action that enables or disables each listed Behaviour whose activate or disable string
 * equals the received mark. Entries with equal strings, or with no component, are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations.TimelineActions
{
	public class AnimationComponentsController
		: TimelineAction
	{
		[System.Serializable]
		public class ComponentActivatorListItem
		{
			public Behaviour Component;
			public string ActivateString;
			public string DisableString;
		}
		
		public List<ComponentActivatorListItem> Components;

		public override void DoAction(string mark)
		{
			if (Components == null || Components.Count == 0)
			{
				return;
			}

			foreach (var component in Components
				.Where(c => c != null)
				.Where(component => component.ActivateString != component.DisableString && component.Component))
			{
				// Activation is checked first; matching is plain string equality.
				if (component.ActivateString == mark)
				{
					component.Component.enabled = true;
				}
				else
				if (component.DisableString == mark)
				{
					component.Component.enabled = false;
				}
			}
		}
	}
}
