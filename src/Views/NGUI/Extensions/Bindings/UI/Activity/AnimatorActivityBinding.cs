/*
 * Enables or disables Animator and each animator in TargetAnimators according to the bound
 * boolean; Animator defaults to the one on the same object.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings;
using Assets.Views.Base.Common.Managing;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI.Activity
{
	public class AnimatorActivityBinding : BooleanBinding
	{
		public Animator Animator;
		public Animator[] TargetAnimators;
		
		protected override void OnAwake()
		{
			if (Animator == null) Animator = GetComponent<Animator>();
		}

		protected override void ApplyNewValue(bool newValue)
		{
			if (Animator != null) Animator.enabled = newValue;
			foreach (var _target in TargetAnimators)
			{
				_target.enabled = newValue;
			}
		}
	}
}
