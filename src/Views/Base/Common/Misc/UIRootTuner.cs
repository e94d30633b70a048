/*
 * On starting, finds the UIRoot if none is assigned and, when one exists, asks the app settings to
 * update screen settings.
 */
using Assets.Views.Base.Common.Initialization;
using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
	[RequireComponent(typeof(UIRoot))]
	public class UIRootTuner : InstantiateInitBehaviour
	{
		public UIRoot Root;

		protected override void OnStarting()
		{
			if (Root == null)
				Root = GetComponent<UIRoot>();

			if (Root != null)
			{
				AppViewBase.Instance.Settings.UpdateScreenSettings();
			}
		}
	}
}
