/*
 * Holds server-supplied string tables: error-code texts keyed by code, and three profanity word
 * lists. Each setter parses its JSON with JsonMain and replaces the whole field, and each field
 * stays null until its setter runs.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Common.StringResources
{
    public class StringResorcesManager
    {
        public Dictionary<int, string> ErrorCodes;
        public string[] ProfanityWordStarts;
        public string[] ProfanityWordParts;
        public string[] ProfanityWords;

        public void SetErrorCodesFromJson(string jsonData)
        {
            // Keys are integer error codes, so the JSON must deserialize as a dictionary with int
            // keys.
            ErrorCodes = JsonMain.FromJsonStr<Dictionary<int, string>>(jsonData);
        }

        public void SetProfanityWordStartsFromJson(string jsonData)
        {
            ProfanityWordStarts = JsonMain.FromJsonStr<string[]>(jsonData);
        }

        public void SetProfanityWordPartsFromJson(string jsonData)
        {
            ProfanityWordParts = JsonMain.FromJsonStr<string[]>(jsonData);
        }

        public void SetProfanityWordsFromJson(string jsonData)
        {
            ProfanityWords = JsonMain.FromJsonStr<string[]>(jsonData);
        }
    }
}
