/*
 * Builds the label text from several bound values, each optionally passed through its own
 * localized format. GetFormattedValues builds the argument array. GetCurrentValue feeds that array
 * into LocalizedFormat either all at once or, in cyclic mode, one value per pass, so each pass
 * fills the {0} slot left by the previous one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Views.Base.Common.Bindings;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI.Text
{
    public class TextMultiBindingWithParams : NguiTextMultiBinding
    {
        /// <summary>
        /// When true, each value is formatted into the previous result; for example "{0} of {{0}}"
        /// with a then b gives "a of {0}", then "a of b".
        /// </summary>
        public bool UsePathsCyclically;
        /// <summary>
        /// When true, formats beyond the last value are appended as plain localized strings.
        /// </summary>
        public bool UseFormatsWithoutValues;

        public List<string> StringFormats = new List<string>();

        protected override string GetCurrentValue()
        {
            if (Values == null)
            {
                return string.Empty;
            }

            return !UsePathsCyclically ? string.Format(LocalizedFormat, GetFormattedValues()) : GetCurrentValueCyclically();
        }

        private string GetCurrentValueCyclically()
        {
            var currentValue = LocalizedFormat;

            foreach (var val in GetFormattedValues())
            {
                currentValue = string.Format(currentValue, val);
            }

            return currentValue;
        }

        private object[] GetFormattedValues()
        {
            var length = !UseFormatsWithoutValues
                ? Values.Length
                : Math.Max(Values.Length, StringFormats.Count);

            var result = new object[length];

            int i;
            for (i = 0; i < Values.Length; i++)
            {
                var format = StringFormats.Count <= i
                    ? string.Empty
                    : TextBinding.LocalizeFormat(StringFormats[i]);

                // Only a format containing {0} wraps the value; otherwise the raw value is kept.
                result[i] = !format.Contains("{0}")
                    ? Values[i]
                    : string.Format(format, Values[i]);
            }

            for (; i < length; i++)
            {
                result[i] = TextBinding.LocalizeFormat(StringFormats[i]);
            }

            return result;
        }
    }
}
