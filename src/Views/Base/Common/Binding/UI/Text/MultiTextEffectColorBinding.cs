/*
 * Pushes each bound Color into the effect color of a UITextAdapter. OnAwake falls back to the
 * adapter on the same GameObject and throws if there is still none. After that, the null check in
 * SetNewValue only matters if Target is cleared later.
 */
using Assets.Dependencies.NGUI.Scripts.UI;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI.Text
{
	[System.Serializable]
	[AddComponentMenu("Braredex/Binding/Multi Text Effect Color Binding")]
	public class MultiTextEffectColorBinding : MultiValueBinding<Color>
	{
		public UITextAdapter Target;

		protected override void OnAwake()
		{
			if(Target == null)
			{
				Target = gameObject.GetComponent<UITextAdapter>();
			}
			if(Target == null)
			{
				throw new System.NullReferenceException("UILabel == null");
			}
		}
		protected override void SetNewValue(Color value)
		{
			if(Target == null)
			{
				return ;
			}
			Target.effectColor = value;
		}
	}
}
