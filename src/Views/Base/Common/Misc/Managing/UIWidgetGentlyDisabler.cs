/*
 * Does the same alpha-based hide and show as the panel variant, but on a UIWidget. Re-enabling
 * also refreshes every UIPanel found under the widget.
 */
using Assets.Views.Base.Controls.MainScene.Navigation;
using UnityEngine;

namespace Assets.Views.Base.Common.Misc.Managing
{
	[RequireComponent(typeof(UIWidget))]
	public class UIWidgetGentlyDisabler : MonoBehaviour, IGentlyDisabler
	{
		public bool GentlyDisabled { get; private set; }
	
		private UIWidget _rect;
		/// <summary>
		/// Looks up the widget on first access and caches it; RequireComponent keeps one present.
		/// </summary>
		private UIWidget Rect { get { return _rect ?? (_rect = GetComponent<UIWidget>()); } }

		public void EnableGently()
		{
			GentlyDisabled = false;
			Rect.alpha = 1f;
			//update anyway because of alpha change 
			UIPanel[] panels = GetComponentsInChildren<UIPanel>();
			foreach (UIPanel panel in panels)
			{
				panel.Refresh();
			}
		}

		public void DisableGently()
		{
			GentlyDisabled = true;
			Rect.alpha = 0f;
		}
	}
}
