/*
 * Shows or hides UIRects by setting alpha to 1 or 0 instead of toggling activity. The shared base
 * activates an inactive object only when showing it; a hide request for an inactive object is
 * dropped. The multi variant points TargetRect at each rect in Targets in turn.
 */
using Assets.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI.Activity
{
	public class AlphaVisibilityBinding : AlphaVisibilityBindingBase
	{
		public UIRect Target;

		protected override UIRect TargetRect
		{
			get { return Target; }
		}

		protected override void OnAwake()
		{
			// Defaults to the UIRect on the same object when none is assigned.
			if (!Target) Target = GetComponent<UIRect>();
		}
	}

	public class AlphaVisibilityMultiBinding : AlphaVisibilityBindingBase
	{
		public System.Collections.Generic.List<UIRect> Targets;

		private UIRect _curRect;

		protected override UIRect TargetRect
		{
			get { return _curRect; }
		}

		protected override void ApplyNewValue(bool newValue)
		{
			if (Targets == null || Targets.Count == 0) 
				return;

			foreach (var target in Targets)
			{
				_curRect = target;
				base.ApplyNewValue(newValue);
			}

			// Reset so TargetRect is null between passes.
			_curRect = null;
		}
	}

	public abstract class AlphaVisibilityBindingBase : BooleanBinding
	{
		protected abstract UIRect TargetRect { get; }
		
		protected override void ApplyNewValue(bool newValue)
		{
			if (!TargetRect) return;

			if (!TargetRect.gameObject.activeSelf)
			{// Activate if object is hidden
				if (newValue) TargetRect.gameObject.SetActive(true);
				else return;
			}
			TargetRect.alpha = newValue ? 1 : 0;
		}
	}
}
