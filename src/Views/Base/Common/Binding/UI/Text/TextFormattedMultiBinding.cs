/*
 * Builds label text from several FormattedString values. The first value supplies the outer
 * format, and the rest become its arguments. Each argument is first run through a format chosen
 * from FormatsList by the value's Index and its position.
 */
using Assets.Dependencies.NGUI.Scripts.UI;
using Assets.ViewModel.Base.Popups;
using System;
using System.Collections.Generic;

namespace Assets.Views.Base.Common.Binding.UI.Text
{
	[Serializable]
	public class FormatHolder
	{
		public string[] Formats;
	}
	
	public class TextFormattedMultiBinding : Assets.Views.Base.Common.Binding.Core.NguiMultiPropertiesBinding<FormattedString>
	{
		public UITextAdapter Label;
		public List<FormatHolder> FormatsList;
		
		protected override Assets.Views.Base.Common.Binding.Core.Helpers.PropertiesHelper<FormattedString> CreateHelper()
		{
			return null;
		}
		
		protected override void OnChange()
		{
			if (Label == null)
				return ;
			
			if (Paths.Count == 0)
				return ;

			base.OnChange();
			
			FormattedString fstr = Values[0] as FormattedString;
			if (fstr == null)
				return ;

			// The argument array takes the larger of the two counts, so format slots with no bound
			// value stay null. For example, 3 values and 2 holders give 2 slots.
			object[] args = new object[Math.Max(FormatsList.Count-1, Values.Length-1)];
			var defaultFormat = FormatsList[0].Formats[0];
			for (var i = 1; i < Values.Length; i++) 
			{
				var value = Values[i] as FormattedString;
				if (value == null || value.Value == null)
				{
					continue;
				}
				FormatHolder holder = FormatsList[value.Index];
				// Position i-1 selects a format inside the chosen holder; past the end of its
				// list, the first format of the first holder is used.
				var format = i - 1 >= holder.Formats.Length ? defaultFormat : holder.Formats[i - 1];
				args[i - 1] = String.Format(format, value.Value);
			}

			// The first value is formatted with the default format, and the result is then used as
			// the format string for the collected arguments.
			var formattedfirstValue = String.Format(defaultFormat, fstr.Value);
			Label.text = String.Format(formattedfirstValue, args);
		}
	}
}
