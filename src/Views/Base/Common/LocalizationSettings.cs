/*
 * Serializable settings that list the supported languages as integers and switch localization on
 * or off, with localization on by default.
 */
using System;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace

namespace Assets.Views.Base.Common {
    [Serializable]
    public class LocalizationSettings {
        public List<int> SupportedLanguages;
        public bool EnableLocalization = true;
    }
}
