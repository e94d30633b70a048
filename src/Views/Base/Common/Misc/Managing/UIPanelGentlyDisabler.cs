/*
 * Hides or shows the attached NGUI panel by setting its alpha to 0 or 1, without deactivating the
 * object, and records the last request in GentlyDisabled.
 */
using Assets.Views.Base.Controls.MainScene.Navigation;
using UnityEngine;

namespace Assets.Views.Base.Common.Misc.Managing
{
	[RequireComponent(typeof(UIPanel))]
	public class UIPanelGentlyDisabler : MonoBehaviour, IGentlyDisabler
	{
		public bool GentlyDisabled { get; private set; }

		private UIPanel _panel;
		/// <summary>
		/// Looks up the required UIPanel on first access and caches it.
		/// </summary>
		private UIPanel Panel { get { return _panel ?? (_panel = GetComponent<UIPanel>()); } }

		public void EnableGently()
		{
			GentlyDisabled = false;
			Panel.alpha = 1f;
		}

		public void DisableGently()
		{
			GentlyDisabled = true;
			Panel.alpha = 0f;
		}
	}
}
