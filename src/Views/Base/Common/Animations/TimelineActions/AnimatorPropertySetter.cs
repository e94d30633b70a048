/*
 * Sets integer parameter ParameterName on an Animator, falling back at Start to one on the same
 * object; without an Animator, calls do nothing.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Animations.TimelineActions
{
	public class AnimatorPropertySetter : MonoBehaviour
	{
		public Animator Animator;
		public string   ParameterName = "State";

		protected void Start()
		{
			if (!Animator)
			{
				Animator = GetComponent<Animator>();
			}
		}

		public void SetParameter(int value)
		{
			if (!Animator)
			{
				return;
			}

			Animator.SetInteger(ParameterName, value);
		}
	}
}
