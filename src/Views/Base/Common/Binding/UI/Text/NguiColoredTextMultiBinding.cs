/*
 * Extends the multi-path text binding so that every occurrence of ColorKey in the produced text
 * becomes a hex color picked by an integer index property. On each change the index is turned into
 * a hex string before base.OnChange runs. GetCurrentValue then substitutes that string into the
 * text the base class returns.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI.Text
{
	[System.Serializable]
	[AddComponentMenu("NGUI/NData/Colored Text Multi Binding")]
	public class NguiColoredTextMultiBinding : NguiTextMultiBinding
	{
		public string ColorKey = "ColorKey";
		public Color32 DefaultColor = new Color32(255, 255, 255, 255);
		public Assets.Views.Base.Common.Binding.Core.BindingPath ColortIndexPath;
		public bool UseColorIndexPath = true;
		public List<Color32> Colors = null;

		private Property<int> _colorIndexProperty;
		private string _currentColor;

		protected override void RegisterPaths()
		{
			base.RegisterPaths();
			if(UseColorIndexPath)
				RegisterPath(ref ColortIndexPath);
		}
		protected override void Bind()
		{
			base.Bind();
			// When UseColorIndexPath is false, a fixed Property<int> holding 0 is used. Index 0
			// then selects Colors[0], or DefaultColor if Colors is null or empty.
			_colorIndexProperty = UseColorIndexPath ? FindProperty<int>(ColortIndexPath) : new Property<int>(0);
			if (_colorIndexProperty != null)
			{
				_colorIndexProperty.OnChange += OnChange;
			}
		}
		protected override void OnChange()
		{
			UpdateCurrentColor();
			base.OnChange();
		}
		private void UpdateCurrentColor()
		{
			if (_colorIndexProperty == null)
			{
				return ;
			}
			var index = _colorIndexProperty.Value;
			// Negative or too-large indexes and a null list all fall back to DefaultColor. For
			// example, index 3 with two colors gives DefaultColor.
			if (index < 0 || Colors == null || index >= Colors.Count)
			{
				_currentColor = ColorToHex(DefaultColor);
				return ;
			}
			_currentColor = ColorToHex(Colors[index]);
		}
		protected override string GetCurrentValue ()
		{
			// Before the first change _currentColor is null, and String.Replace with a null
			// replacement removes ColorKey instead of inserting a color.
			return base.GetCurrentValue().Replace(ColorKey, _currentColor);
		}
		private static string ColorToHex(Color32 c)
		{
			// Alpha is written only when below 255. Opaque (255,0,0,255) gives "ff0000", while
			// (255,0,0,128) gives "ff000080".
			return c.a < 255 ? string.Format("{0:x2}{1:x2}{2:x2}{3:x2}", c.r, c.g, c.b, c.a) : string.Format("{0:x2}{1:x2}{2:x2}", c.r, c.g, c.b);
		}
	}
}
