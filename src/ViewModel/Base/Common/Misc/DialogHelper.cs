/*
 * Maps the flag values of two dialog-result enums to localized button captions and back again.
 * FetchButtons picks the results whose bits are set in a filter, and first refills the matching
 * caption dictionary from the localizer. FetchButtonsName chains that with FetchButtonTextByResult
 * to return the captions in the same order. The two dictionaries are shared static state. Only
 * FetchButtons and the text-to-result lookups fill them, so FetchButtonTextByResult returns the
 * bare enum name for any result asked for before one of those calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class DialogHelper
    {
        /// <summary>
        /// Holds captions keyed by the int value of each DialogResult. It stays empty until
        /// FillButtonsTextDictionary runs.
        /// </summary>
        private static readonly Dictionary<int, string> DialogButtonsText = new Dictionary<int, string>();
        /// <summary>
        /// Holds captions keyed by the int value of each ErrorDialogResult, filled by
        /// FillErrorButtonsTextDictionary.
        /// </summary>
        private static readonly Dictionary<int, string> ErrorDialogButtonsText = new Dictionary<int, string>();
        public static readonly ErrorDialogResult[] ButtonsWithTimer = { ErrorDialogResult.Retry, ErrorDialogResult.Relogin };

        /// <summary>
        /// Runs on every FetchButtons call and every text lookup, so captions follow the current
        /// localization. The indexer in AddButtonText overwrites earlier entries, so repeat runs do
        /// not throw.
        /// </summary>
        private static void FillButtonsTextDictionary()
        {
            AddButtonText(DialogResult.Ok, "global-app_ok");
            AddButtonText(DialogResult.Cancel, "global-app_cancel");
            AddButtonText(DialogResult.Yes, "global-app_yes");
            AddButtonText(DialogResult.No, "global-app_no");
        }

        private static void FillErrorButtonsTextDictionary()
        {
            AddButtonText(ErrorDialogResult.Yes, "global-app_yes");
            AddButtonText(ErrorDialogResult.No, "global-app_no");
            AddButtonText(ErrorDialogResult.Continue, "global-app_continue");
            AddButtonText(ErrorDialogResult.Retry, "global-app_retry");
            AddButtonText(ErrorDialogResult.Abort, "global-app_abort");
            AddButtonText(ErrorDialogResult.Relogin, "global-app_relogin");
            AddButtonText(ErrorDialogResult.Support, "forms-login-support");
            AddButtonText(ErrorDialogResult.LogOut, "global-app_logoff");
            AddButtonText(ErrorDialogResult.Download, "global-app_download");
            AddButtonText(ErrorDialogResult.Ok, "global-app_ok");
        }

        /// <summary>
        /// When the localizer gives null or an empty string, the enum name is stored instead, so a
        /// caption is never empty: an unlocalized Ok is stored as "Ok".
        /// </summary>
        private static void AddButtonText(DialogResult target, string key)
        {
            string text = Localizer.SafeLocalize(key);

            if (string.IsNullOrEmpty(text))
            {
                text = target.ToString();
            }

            DialogButtonsText[(int)target] = text;
        }

        private static void AddButtonText(ErrorDialogResult target, string key)
        {
            string text = Localizer.SafeLocalize(key);

            if (string.IsNullOrEmpty(text))
            {
                text = target.ToString();
            }

            ErrorDialogButtonsText[(int)target] = text;
        }

        /// <summary>
        /// Does not fill the dictionary itself, so a result with no entry yet falls back to its
        /// enum name.
        /// </summary>
        public static string FetchButtonTextByResult(DialogResult result)
        {
            string text;
            bool found = DialogButtonsText.TryGetValue((int)result, out text);
            return !found ? result.ToString() : text;
        }

        public static string FetchButtonTextByResult(ErrorDialogResult result)
        {
            string text;
            bool found = ErrorDialogButtonsText.TryGetValue((int)result, out text);
            return !found ? result.ToString() : text;
        }

        public static DialogResult[] FetchButtons(DialogResult filter)
        {
            FillButtonsTextDictionary();
            List<int> filtered = Filter(Enum.GetValues(typeof(DialogResult)), (int)filter);
            DialogResult[] buttonsArray = new DialogResult[filtered.Count];

            for (int i = 0; i < buttonsArray.Length; i++)
                buttonsArray[i] = (DialogResult)filtered[i];

            return buttonsArray;
        }

        public static ErrorDialogResult[] FetchButtons(ErrorDialogResult filter)
        {
            FillErrorButtonsTextDictionary();
            List<int> filtered = Filter(Enum.GetValues(typeof(ErrorDialogResult)), (int)filter);
            ErrorDialogResult[] buttonsArray = new ErrorDialogResult[filtered.Count];

            for (int i = 0; i < buttonsArray.Length; i++)
                buttonsArray[i] = (ErrorDialogResult)filtered[i];

            return buttonsArray;
        }

        /// <summary>
        /// Keeps each enum value that shares at least one set bit with the filter, in the order
        /// Enum.GetValues yields them. A zero value never passes. A filter built as Yes | No
        /// returns Yes and No, plus any other defined value that contains either bit.
        /// </summary>
        private static List<int> Filter(Array arr, int filter)
        {
            List<int> filtered = new List<int>(arr.Length);

            foreach (int val in arr)
                if ((filter & val) > 0)
                    filtered.Add(val);

            return filtered;
        }

        /// <summary>
        /// ContainsValue needs an exact, case-sensitive match before the case-insensitive First
        /// picks a key. Text matching no caption, null included, gives None. Example: if Ok's
        /// caption is "OK", "OK" returns Ok but "ok" returns None.
        /// </summary>
        public static DialogResult FetchDialogResultByButtonText(string buttonText)
        {
            FillButtonsTextDictionary();

            return (DialogResult)(
                DialogButtonsText.ContainsValue(buttonText) 
                    ? DialogButtonsText.First(x => String.Compare(x.Value, buttonText, StringComparison.InvariantCultureIgnoreCase) == 0).Key 
                    : (int)DialogResult.None);
        }

        public static ErrorDialogResult FetchErrorDialogResultByButtonText(string buttonText)
        {
            FillErrorButtonsTextDictionary();

            return (ErrorDialogResult)(ErrorDialogButtonsText.ContainsValue(buttonText)
                    ? ErrorDialogButtonsText.First(x => String.Compare(x.Value, buttonText, StringComparison.InvariantCultureIgnoreCase) == 0)
                        .Key
                    : (int)ErrorDialogResult.None);
        }

        /// <summary>
        /// Each caption lines up by index with the result FetchButtons returns for the same filter.
        /// </summary>
        public static string[] FetchButtonsName(DialogResult buttons)
        {
            var result = FetchButtons(buttons);
            var buttonsArray = new string[result.Length];

            for (int i = 0; i < buttonsArray.Length; i++)
                buttonsArray[i] = FetchButtonTextByResult(result[i]);

            return buttonsArray;
        }

        public static string[] FetchButtonsName(ErrorDialogResult buttons)
        {
            var result = FetchButtons(buttons);
            var buttonsArray = new string[result.Length];

            for (int i = 0; i < buttonsArray.Length; i++)
                buttonsArray[i] = FetchButtonTextByResult(result[i]);

            return buttonsArray;
        }
    }
}
