/*
 * Two ActivityBaseBinding variants that differ in which GameObject they switch. ActivityBinding
 * switches its own object and updates the context only while the component is enabled.
 * ActivityExternalBinding switches the separately assigned Target.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI.Activity
{
	[AddComponentMenu("Braredex/Binding/Activity Binding")]
	public class ActivityBinding : ActivityBaseBinding
	{
		protected override GameObject ActivityTarget
		{
			get { return gameObject; }
		}

		protected override bool CanUpdateContext
		{
			get { return enabled; }
		}
	}

	[AddComponentMenu("Braredex/Binding/Activity External Binding")]
	public class ActivityExternalBinding : ActivityBaseBinding
	{
		public GameObject Target;

		protected override GameObject ActivityTarget
		{
			get { return Target; }
		}
	}

}
