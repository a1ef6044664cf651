/*
 * Maps Unity SystemLanguage values to two-letter language codes, and maps those codes to full
 * culture names used to build CultureInfo objects. The static constructor fills both tables once,
 * and every code in the language table is also a key in the culture table, so a code taken from
 * GetLanguageCodes always resolves in GetCulture.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace App.Globals
{
    public class CultureMap
    {
        /// <summary>
        /// Two-letter code to full culture name, read by GetCulture; the static constructor is the
        /// only place it is written.
        /// </summary>
        private static readonly Dictionary<string, string> cultureNames;

        /// <summary>
        /// SystemLanguage to two-letter code; the values are the keys of cultureNames.
        /// </summary>
        private static readonly Dictionary<SystemLanguage, string> languageCodes;

        /// <summary>
        /// Runs once before first use; Dictionary.Add throws on a repeated key, so each language
        /// and code may appear only once.
        /// </summary>
        static CultureMap()
        {
            Dictionary<SystemLanguage, string> dictionary = new Dictionary<SystemLanguage, string>();
            dictionary.Add(SystemLanguage.English, "en");
            dictionary.Add(SystemLanguage.German, "de");
            dictionary.Add(SystemLanguage.French, "fr");
            dictionary.Add(SystemLanguage.Italian, "it");
            dictionary.Add(SystemLanguage.Czech, "cs");
            dictionary.Add(SystemLanguage.Hungarian, "hu");
            dictionary.Add(SystemLanguage.Norwegian, "no");
            dictionary.Add(SystemLanguage.Polish, "pl");
            dictionary.Add(SystemLanguage.Romanian, "ro");
            dictionary.Add(SystemLanguage.Slovenian, "sl");
            dictionary.Add(SystemLanguage.Slovak, "sk");
            dictionary.Add(SystemLanguage.Spanish, "es");
            dictionary.Add(SystemLanguage.Swedish, "sv");
            dictionary.Add(SystemLanguage.Russian, "ru");
            CultureMap.languageCodes = dictionary;
            Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
            dictionary2.Add("en", "en-GB");
            dictionary2.Add("de", "de-DE");
            dictionary2.Add("fr", "fr-FR");
            dictionary2.Add("it", "it-IT");
            dictionary2.Add("cs", "cs-CZ");
            dictionary2.Add("hu", "hu-HU");
            // The code "no" maps to the Bokmål culture name nb-NO, not to a name starting with
            // "no-".
            dictionary2.Add("no", "nb-NO");
            dictionary2.Add("pl", "pl-PL");
            dictionary2.Add("ro", "ro-RO");
            dictionary2.Add("sl", "sl-SI");
            dictionary2.Add("sk", "sk-SK");
            dictionary2.Add("es", "es-ES");
            dictionary2.Add("sv", "sv-SE");
            dictionary2.Add("ru", "ru-RU");
            CultureMap.cultureNames = dictionary2;
        }

        /// <summary>
        /// Precedence is a non-empty cultureName, then languageCode looked up in cultureNames, then
        /// the default code; for example (null, "no") gives nb-NO and ("", "pt") falls through to
        /// en-GB.
        /// </summary>
        public static CultureInfo GetCulture(string cultureName, string languageCode)
        {
            if (!string.IsNullOrEmpty(cultureName))
            {
                return new CultureInfo(cultureName);
            }
            string name = string.Empty;
            if (CultureMap.cultureNames.TryGetValue(languageCode, out name))
            {
                return new CultureInfo(name);
            }
            // Works only while the default code is a key of cultureNames.
            return new CultureInfo(CultureMap.cultureNames[CultureMap.GetDefaultLanguageCode()]);
        }

        public static string GetDefaultLanguageCode()
        {
            return "en";
        }

        /// <summary>
        /// Returns the shared static dictionary itself, so a change made by one caller is seen by
        /// every later caller.
        /// </summary>
        public static Dictionary<SystemLanguage, string> GetLanguageCodes()
        {
            return CultureMap.languageCodes;
        }

        public class LocaleHelper
        {
            public LocaleHelper()
            {
            }
        }
    }
}
