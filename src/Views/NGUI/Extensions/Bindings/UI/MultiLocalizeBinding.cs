/*
 * Shows a localized string in a UIText on the same object, taking the key from the
 * MultiValueBinding base and, optionally, an argument from a TextBinding beside it.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Views.Base.Common.Bindings;
using Assets.Views.Base.Common.Bindings.UI;
using Assets.Views.NGUI.Extensions.UI.Text;
using UnityEngine;
namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
	[AddComponentMenu("Braredex/Bindings/Multi Localize Binding")]
	public class MultiLocalizeBinding : MultiValueBinding<string>
	{
		public string Format = "{0}";
		
		private UIText _uiText;
		
		protected override void Bind()
		{
            base.Bind();
            _uiText = GetComponent<UIText>();
		}

		protected override void SetNewValue(string key)
		{
			if (!_uiText)
            {
                return;
            }


		    var textBinding = GetComponent<TextBinding>();
		    // With no TextBinding and a Format of at most three characters, such as the default
		    // "{0}", the key is localized alone and Format is ignored. Otherwise the TextBinding
		    // value, or an empty string, goes to Localize and the result is placed into
		    // LocalizedFormat.
		    if (!textBinding && Format.Length <= 3)
		    {
                _uiText.text = Localizer.Instance.Localize(key);
            }
			else
			{
		        var result = Localizer.Instance.Localize(key, !textBinding ? string.Empty : textBinding.GetValue());
		        _uiText.text = string.Format(LocalizedFormat, result);
			}

			
		}

	    protected virtual string LocalizedFormat
	    {
	        get { return TextBinding.LocalizeFormat(Format);  }
	    }
	}

    
}
