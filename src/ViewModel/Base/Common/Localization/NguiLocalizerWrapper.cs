using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Assets.Model.Base;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Localization;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Settings;
using UnityEngine;

namespace Assets.ViewModel.Base.Common.Localization
{
    /// <summary>
    /// Localizer over one key/value dictionary; each loaded dictionary is also handed to the global
    /// NGUI Localization.
    /// </summary>
    public class NguiLocalizerWrapper : ILocalizator
    {
        private ILocalizationPolicy _policy;
        private Dictionary<string, string> _dictionary;
        private readonly object _locker = new object();

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public NguiLocalizerWrapper()
        {
            // The setter rejects null, so _policy is never null.
            _policy = new LocalizationPolicyEmptyString();
        }

        public CultureInfo CurrentCulture { get; set; }

        public string Locale { get; private set; }

        /// <summary>
        /// Requires both a non-empty locale and a dictionary; CheckInited only checks the
        /// dictionary.
        /// </summary>
        public bool Inited { get { return !string.IsNullOrEmpty(Locale) && _dictionary != null; } }

        public ILocalizationPolicy NotFoundPolicy
        {
            get { return _policy; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                _policy = value;
            }
        }

        public void Reset()
        {
            Locale = null;
            _dictionary = null;
        }

        /// <summary>
        /// Loads "Strings/&lt;csvFileName&gt;" through Unity's Resources API, which must run on the
        /// main thread.
        /// </summary>
        public void Init(string csvFileName = "en")
        {
            AppModel.MainThread.CheckCurrent();

            TextAsset textAsset = Resources.Load("Strings/" + csvFileName, typeof(TextAsset)) as TextAsset;

            if (textAsset == null)
            {
                throw new InvalidOperationException(string.Format("NguiLocalizerWrapper: Cannot load Text Asset with name \"{0}\". It seems that file does not exist.", csvFileName));
            }

            ByteReader reader = new ByteReader(textAsset);
            Dictionary<string, string> dictionary = reader.ReadDictionary();
            if (dictionary == null)
            {
                throw new InvalidOperationException(string.Format("NguiLocalizerWrapper: Cannot load Text Asset with name \"{0}\". It seems that file has wrong format.", csvFileName));
            }

            // Locale and dictionary are assigned together under the same lock that Localize and
            // AppendStrings use.
            lock (_locker)
            {
                // Locale takes the asset's name, while the global Localization is keyed by
                // csvFileName.
                Locale = textAsset.name;
                _dictionary = dictionary;
            }

            global::Localization.Set(csvFileName, dictionary);
        }

        public void Init(string locale, Dictionary<string, string> keyValueDict)
        {
            AppModel.MainThread.CheckCurrent();

            // An empty locale is rejected too, because Inited treats it as uninitialised.
            if (string.IsNullOrEmpty(locale))
                throw new ArgumentNullException("locale");

            if (keyValueDict == null)
                throw new ArgumentNullException("keyValueDict");

            lock (_locker)
            {
                Locale = locale;
                // The caller's dictionary is stored by reference, so AppendStrings writes into it.
                _dictionary = keyValueDict;
            }

            global::Localization.Set(Locale, _dictionary);
        }

        public string Localize(string key)
        {
            // Throws before initialisation instead of falling back to the policy. A null key
            // throws from TryGetValue.
            CheckInited();
            string text;
            lock (_locker)
            {
                if (_dictionary.TryGetValue(key, out text))
                {
                    return text;
                }
            }

            // The missing-key warning is logged only while the app model is active.
            if (AppModel.IsActive)
            {
                Log.WarnFormat("Localizer: Cannot find localize key '{0}'", key);
            }

            return _policy.OnKeyNotFoundHandler(key);
        }

        public string Localize(string key, params object[] args)
        {
            try
            {
                string format = Localize(key);
                // Empty text, including an empty policy result, goes to the not-found policy
                // instead of being formatted.
                return string.IsNullOrEmpty(format) ? _policy.OnKeyNotFoundHandler(key) : string.Format(format, args);
            }
            catch (FormatException)
            {
                // A translation with bad placeholders, e.g. "{1}" with one argument, falls back to
                // the policy instead of throwing.
                Log.WarnFormat("Localizer: Invalid format. key: '{0}'", key);
            }
            return _policy.OnKeyNotFoundHandler(key);
        }

        public void AppendStrings(Dictionary<string, string> appendDict)
        {
            if (appendDict == null) throw new ArgumentNullException("appendDict");

            CheckInited();

            lock (_locker)
            {
                foreach (KeyValuePair<string, string> pair in appendDict)
                {
                    // Existing keys are overwritten and new keys are added.
                    _dictionary[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>
        /// True only when the current culture maps to Chinese.
        /// </summary>
        public static bool UseLeftAling()
        {
            Language lang = LanguageHelper.GetLanguage(AppViewModel.GetCurrentCulture().Name);
            switch (lang)
            {
                case Language.Chinese:
                    return true;
            }
            return false;
        }

        private void CheckInited()
        {
            if (_dictionary == null)
            {
                throw new InvalidOperationException("Localizer is not initialized.");
            }
        }
    }
}
