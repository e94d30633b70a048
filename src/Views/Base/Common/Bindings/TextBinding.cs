/*
 * Base for bindings that show a view-model value as text. Bind finds the property at Path and sets
 * up a getter, plus a setter where the property allows one. OnChange reads the value through
 * GetValue, which escapes and formats it, and hands the result to ApplyNewValue in the subclass.
 * LocalizeFormat swaps $key$ tokens in Format for localized text.
 */
using System;
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;

namespace Assets.Views.Base.Common.Bindings
{
    public abstract class TextBinding : Core.Binding
    {
        public string Format = "{0}";
        public bool Escape;
        protected bool IgnoreChanges;
        private readonly TextPropertiesHelper _helper = new TextPropertiesHelper();
        private Property _targetProperty;
        /// <summary>
        /// Holds a value passed to SetValue when the property can't be written. GetValue shows it
        /// once, and OnChange then clears it.
        /// </summary>
        private string _notNotifiedValue;
        private bool _canSet;

        protected virtual string LocalizedFormat
        {
            get { return LocalizeFormat(Format); }
        }

        protected virtual bool ApplyFormatForEmptyStrings
        {
            get { return true; }
        }

        protected abstract void ApplyNewValue(string newValue);

        protected override void Unbind()
        {
            Unsubscribe(ref _targetProperty);
            _helper.UpdateGetter(null);
        }

        protected override void Bind()
        {
            _targetProperty = FindProperty(Path);
            if (_targetProperty == null)
                return;
            // Without a readable getter the binding stays unsubscribed, so OnChange never fires
            // for this property.
            if (!_helper.UpdateGetter(_targetProperty))
                return;
            _canSet = _helper.UpdateSetter(_targetProperty);
            _targetProperty.OnChange += OnChange;
        }

        public void SetValue(string newValue)
        {
            // A read-only property can't take the value, so it is shown directly through OnChange
            // instead. If OnChange returns early because there is no property or IgnoreChanges is
            // set, the value stays pending.
            if (!_canSet)
            {
                this._notNotifiedValue = newValue;
                this.OnChange();
				return;
            }
		
			this._notNotifiedValue = null;
			this._helper.SetValue(newValue);
        }

        public virtual string GetValue()
        {
		    string value;
			if(!this._canSet && this._notNotifiedValue != null)
			{
				value = this._notNotifiedValue;
			}
			else if(this._helper != null)
			{
				value = this._helper.GetValue();
			}
			else
			{
				value = string.Empty;
			}

			if(this.Escape)
			{
				value = EscapeString(value);
			}

			// Example: Format "{0} pts" and an empty value give " pts", or "" when
			// ApplyFormatForEmptyStrings is false.
			return ApplyFormatForEmptyStrings || !string.IsNullOrEmpty(value)
				? string.Format(LocalizedFormat, value)
				: value;
        }

        protected override void OnChange()
        {
            if (_targetProperty == null || IgnoreChanges) 
				return;
                
            string newValue = GetValue();
            _notNotifiedValue = null;
            ApplyNewValue(newValue);

            base.OnChange();
        }

		public static string EscapeString(string str)
		{
			if (str == null)
			{
				return null;
			}
		
			for (int i = 0; i < str.Length; i++)
			{
				// Prefixes every '[' not already preceded by a backslash. The i++ skips past the
				// inserted character, so "a[b" becomes "a\[b" and "\[b" is left alone.
				if (str[i] == '[' && (i == 0 || str[i - 1] != '\\'))
				{
					str = str.Insert(i, "\\");
					i++;
				}
			}
		
			return str;
		}

        public static string LocalizeFormat(string input)
        {
            string result = string.Empty;
            int currentIndex = 0;

            while (true)
            {
                // Example: "Score: $score$ {0}" copies "Score: ", reads the token "score" between
                // the dollars at 7 and 13, localizes it, then copies " {0}".
                int tokenStart = input.IndexOf('$', currentIndex);
                if (tokenStart < 0)
                {
                    result += input.Substring(currentIndex);
                    break;
                }

                if (tokenStart > currentIndex)
                {
                    result += input.Substring(currentIndex, tokenStart - currentIndex);
                    currentIndex = tokenStart;
                }

                int tokenEnd = input.IndexOf('$', currentIndex + 1);
                // An unmatched '$' ends parsing and drops itself and the rest of the input, so
                // "a$b" yields "a".
                if (tokenEnd < 0)
                    break;

                // "$$" is the escape for a literal dollar sign.
                if (tokenEnd == tokenStart + 1)
                {
                    result += '$';
                }
                else
                {
                    string token = input.Substring(tokenStart + 1, tokenEnd - tokenStart - 1);
                    result += Localizer.Instance.Localize(token);
                }

                currentIndex = tokenEnd + 1;

			}

            return result;
        }
    }
}
