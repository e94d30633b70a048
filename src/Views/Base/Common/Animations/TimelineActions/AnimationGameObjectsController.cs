/*
 * Timeline action that activates or deactivates listed GameObjects by matching mark strings.
 * Entries whose two strings are equal or that have no object are skipped, and null or empty
 * strings never match. Example: Activate "show", Disable "hide", mark "hide" gives
 * SetActive(false).
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations.TimelineActions
{
	public class AnimationGameObjectsController
		: TimelineAction
	{
		[System.Serializable]
		public class ComponentActivatorListItem
		{
			public GameObject GameObject;
			public string ActivateString;
			public string DisableString;
		}

		public List<ComponentActivatorListItem> GameObjects;

		public override void DoAction(string mark)
		{
			if (GameObjects == null || GameObjects.Count == 0)
			{
				return;
			}

			foreach (var component in GameObjects
				.Where(c => c != null)
				.Where(component => component.ActivateString != component.DisableString && component.GameObject))
			{
				if (!string.IsNullOrEmpty(component.ActivateString) && component.ActivateString == mark)
				{
					component.GameObject.SetActive(true);
				}
				else
					if (!string.IsNullOrEmpty(component.DisableString) && component.DisableString == mark)
					{
						component.GameObject.SetActive(false);
					}
			}
		}
	}
}
