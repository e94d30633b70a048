/*
 * When starting, uses the assigned UIRoot or, if none is set, the one on this GameObject. It then
 * has the app view singleton's settings update the screen settings.
 */
using Assets.Views.Base;
using Assets.Views.Base.Common.Managing;
using Assets.Views.Base.Common.Misc;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions
{
	[RequireComponent(typeof (UIRoot))]
	public class UIRootTuner : InstantiateInitBehaviour
	{
		// Components
		public UIRoot Root;

		protected override void OnStarting()
		{
			if(Root == null)
			{
				Root = GetComponent<UIRoot>();
			}

			if(Root != null)
			{
				SingletonBehavior<AppViewBase>.Instance.Settings.UpdateScreenSettings();
			}
		}
	}
}
