/*
 * Maps game languages to locale names and culture objects, and filters the selectable languages
 * against a server-supplied list of supported language ids. Both directions scan the locale table
 * linearly, and a miss returns the default key-value pair. Culture lookup compares only the first
 * two letters of a name and falls back to en-US, and Korean gets custom date and time patterns.
 * The supported list is static state shared by all callers and is replaced as a whole.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Assets.Model.Base.Common.Settings {

public static class LanguageHelper {
  /// <summary>
  /// The empty string maps to None, so an unknown language converts to an empty locale.
  /// </summary>
  private static readonly Dictionary<string, int> LocaleLanguages = new Dictionary<string, int> {
    {string.Empty, (int)Language.None},
    {"en-US", (int)Language.English},
    {"ru-RU", (int)Language.Russian},
    {"de-DE", (int)Language.German},
    {"fr-FR", (int)Language.French},
    {"es-ES", (int)Language.Spanish},
    {"it-IT", (int)Language.Italian},
    {"pt-PT", (int)Language.Portuguese},
    {"zh-CN", (int)Language.Chinese},
    {"ko-KR", (int)Language.Korean},
    {"ja-JP", (int)Language.Japanese},
    {"el-GR", (int)Language.Chinese2},
    {"vi-VN", (int)Language.Japanese2},
  };

  /// <summary>
  /// Display order of selectable languages; None is never listed.
  /// </summary>
  public static readonly Language[] Languages = {
    Language.English,
    Language.Russian,
    Language.German,
    Language.French,
    Language.Spanish,
    Language.Italian,
    Language.Portuguese,
    Language.Chinese,
    Language.Korean,
    Language.Japanese,
    Language.Chinese2,
    Language.Japanese2,
  };

  public static IEnumerable<Language> GetEnabledLanguages() {
    // Keeps the display order of Languages.
    return Languages.Where(language => !IsDisabled(language));
  }

  public static bool IsDisabled(this Language lg) {
    // While no list is set every language is enabled; once a list is set, any language whose int
    // value is absent from it is disabled.
    return _supportedLanguages != null && !_supportedLanguages.Contains((int)lg);
  }

  private static List<int> _supportedLanguages; // if null all languages supported

  public static string InvariantLocale {
    get { return "en-US"; }
  }

  public static string ToLocale(this Language lang) {
    // A reverse scan of the pairs, e.g. Language.Korean gives "ko-KR"; a value not in the table
    // yields a null key.
    return LocaleLanguages.FirstOrDefault(pair => pair.Value == (int)lang).Key;
  }

  public static Language GetLanguage(string locale) {
    // The match is exact and case-sensitive, so "en-us" is a miss; a miss casts the default value
    // 0 to Language.
    return (Language)LocaleLanguages.FirstOrDefault(pair => pair.Key == locale).Value;
  }

  public static CultureInfo GetCultureInfo(string localeName) {
    if (!string.IsNullOrEmpty(localeName) && localeName.Length >= 2) {
      // Only the lower-cased two-letter prefix is compared with the start of each table key, and
      // the first key in enumeration order wins, e.g. "RU" or "ru-BY" gives ru-RU.
      string name = localeName.Substring(0, 2).ToLower();
      foreach (var ln in LocaleLanguages.Keys) {
        if (!string.IsNullOrEmpty(name) && ln.StartsWith(name))
          return GetInfoWithTrueFormat(ln);
      }
    }
    // Reached for null, one-letter or unmatched names such as "nl".
    return new CultureInfo(InvariantLocale);
  }

  public static void UpdateSupportedLanguages(List<int> supportedLanguages) {
    _supportedLanguages = supportedLanguages;
  }

  private static CultureInfo GetInfoWithTrueFormat(string localeName) {
    // The caller passes only keys taken from the table, so this indexer lookup cannot miss.
    var language = LocaleLanguages[localeName];
    switch (language) {
    case (int)Language.Korean:
      var info = new CultureInfo(localeName);
      info.DateTimeFormat.FullDateTimePattern = "yyyy'년' M'월' d'일' tt h'시' mm'분' ss'초'";
      info.DateTimeFormat.ShortTimePattern = "h:mm tt";
      info.DateTimeFormat.LongTimePattern = "h'시' mm'분' ss'초' tt";
      return info;
    default:
      return new CultureInfo(localeName);
    }
  }

  public static bool UseLeftAling() {
    var name = AppModel.GetCurrentCulture().Name;
    var language = LanguageHelper.GetLanguage(name);
    // The current culture name must equal a table key exactly to be recognised, and only Chinese
    // returns true.
    switch (language) {
    case Language.Chinese:
      return true;
    default:
      return false;
    }
  }

  public static string GetCurrentLocaleShortName() {
    var culture = AppModel.GetCurrentCulture();
    return culture.TwoLetterISOLanguageName;
  }
}
}
