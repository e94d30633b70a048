/*
 * Defines two ways to handle a missing localization key: return an empty string, or throw an
 * exception that carries the key. Also defines LocalizedText, a JSON-mapped holder for one
 * localized string that converts to and from string.
 */
using System;
using Json;
using UnityEngine;

namespace Assets.Model.Base.Common.Localization
{
    public class LocalizationPolicyEmptyString : ILocalizationPolicy
    {
        public string OnKeyNotFoundHandler(string key)
        {
            return string.Empty;
        }
    }

    class LocalizationPolicyThrowException : ILocalizationPolicy
    {
        public string OnKeyNotFoundHandler(string key)
        {
            // This policy fails hard; callers get the missing key from the exception's Key
            // property.
            throw new LocalizationKeyNotFound(key);
        }
    }

    public class LocalizationKeyNotFound : InvalidOperationException
    {
        public LocalizationKeyNotFound(string key)
            : base(string.Format("Localization key \"{0}\" not found.", key))
        {
            Key = key;
        }

        public string Key{ get; private set; }
    }

    public class LocalizedText
    {
        /// <summary>
        /// Stored under the short JSON key "c".
        /// </summary>
        [Json("c")]
        public string Value;

        public override string ToString()
        {
            return Value ?? string.Empty;
        }

        public static implicit operator string(LocalizedText text)
        {
            // A null wrapper converts to null, whereas ToString on an instance turns a null Value
            // into an empty string.
            return text == null ? null : text.Value;
        }

        /// <summary>
        /// Explicit, so wrapping a plain string is always visible at the call site.
        /// </summary>
        public static explicit operator LocalizedText(string text)
        {
            return new LocalizedText
            {
                Value = text
            };
        }
    }
}
