/*
 * Variant of the text multi-binding that runs each bound value through its own entry in
 * StringFormats before building the final text. The text is built either with one String.Format
 * call or by applying the values one after another.
 */
using System.Collections.Generic;

namespace Assets.Views.Base.Common.Binding.UI.Text
{
   public class TextMultiBindingWithParams : NguiTextMultiBinding
    {
        public bool UsePathsCyclically;
        public bool UseFormatsWithoutValues;
        public List<string> StringFormats = new List<string>();

        protected override string GetCurrentValue()
        {
            if (Values == null)
            {
                return string.Empty;
            }
            return UsePathsCyclically ? GetCurrentValueCyclically() : string.Format(LocalizedFormat, GetFormattedValues());
        }

        private string GetCurrentValueCyclically()
        {
            var format = LocalizedFormat;
            foreach (var item in GetFormattedValues())
            {
                // Each pass fills {0} with one item, so each item must bring the next {0}. Format
                // "x {0}" with items "a {0}" then "b" gives "x a {0}", then "x a b".
                format = string.Format(format, item);
            }
            return format;
        }

        private object[] GetFormattedValues()
        {
            // With UseFormatsWithoutValues, formats past the last value are passed on as plain
            // strings. For example, 2 values and 4 formats give 4 items, the last two being
            // StringFormats[2] and [3].
            var count = UseFormatsWithoutValues ? System.Math.Max(Values.Length, StringFormats.Count) : Values.Length;
            var  result = new object[count];
            var i = 0;
            for (; i < Values.Length; i++)
            {
                // A format is applied only if it contains {0}; otherwise the raw value is kept.
                result[i] = StringFormats.Count > i && StringFormats[i].Contains("{0}") ? string.Format(StringFormats[i], Values[i]) : Values[i];
            }
            for (; i < count; i++)
            {
                result[i] = StringFormats[i];
            }

            return result;
        }
    }
}
