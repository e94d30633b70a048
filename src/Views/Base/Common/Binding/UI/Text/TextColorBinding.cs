/*
 * Colors the UIWidget on the same GameObject from a boolean: true picks FirstColor, false picks
 * SecondColor. If no widget is found, changes are ignored.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI.Text
{
	[System.Serializable]
	[AddComponentMenu("Braredex/Binding/Text Color Binding")]
	public class TextColorBinding : NguiBooleanBinding
	{
		public Color FirstColor = new Vector4(1.00f, 0.95f, 0.79f, 1.00f);
		public Color SecondColor = new Vector4(0.42f, 0.69f, 0.23f, 1.00f);

		private UIWidget _uiLabel;

		protected override void OnAwake ()
		{
			base.OnAwake ();

			_uiLabel = GetComponent<UIWidget>();
		}
		protected override void ApplyNewValue (bool newValue)
		{
			if (_uiLabel == null)
				return;
			
			_uiLabel.color = newValue ? FirstColor : SecondColor;
		}
	}
}
