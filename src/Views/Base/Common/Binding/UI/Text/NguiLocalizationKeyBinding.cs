/*
 * Treats the bound string as a localization key: it is written into the UILocalize on the same
 * GameObject, which is then told to re-localize at once.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI.Text
{
	[System.Serializable]
	public class NguiLocalizationKeyBinding : NguiTextBinding
	{
		private UILocalize _localize;

		protected override void OnAwake ()
		{
			base.OnAwake();

			_localize = GetComponent<UILocalize>();
		}
		protected override void ApplyNewValue (string newValue)
		{
			_localize.key = newValue;
			_localize.OnLocalize();
		}
	}
}
