/*
 * Resolves localized strings and per-language font substitutions. GetString reads the primary
 * table from DataManager, then the fallback table, and expands each angle-bracket token by looking
 * it up as another key, recursing through GetString. Font maps are built once in Initialize, and
 * Language reads the current language from DeviceManager.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    public class LocalizationManager
    {
        public delegate void LocalizedStringsLoadedHandler();
        public LocalizedStringsLoadedHandler OnLocalizedStringsLoaded;

        public Dictionary<SystemLanguage, Dictionary<string, string>> _FontsForLanguage { get; private set; }

        public SystemLanguage Language
        {
            get { return _deviceManager.GetCurrentLanguage(); }
        }

        [Inject]
        private DeviceManager _deviceManager;

        private DataManager _dataManager;

        [Inject]
        private void Initialize(DataManager dataManager)
        {
            _dataManager = dataManager;
            // Subscribing the empty handler keeps OnLocalizedStringsLoaded non-null, so it can be
            // invoked without a null check unless it is reassigned.
            OnLocalizedStringsLoaded += OnLocalizedStringsLoadedHandler;

            _FontsForLanguage = new Dictionary<SystemLanguage, Dictionary<string, string>>();

            Dictionary<string, string> dictJp = new Dictionary<string, string>();
            dictJp.Add("Mission Script", "Fonts/KFhimaji");
            dictJp.Add("Bebas Kai", "Fonts/Makinas-Scrap-5");
            dictJp.Add("Arial Rounded MT Bold", "Fonts/Boku2-Bold");
            _FontsForLanguage.Add(SystemLanguage.Japanese, dictJp);

            // This one dictionary instance is shared by all seven languages below, so a change to
            // it applies to each of them. It maps all three font names to Arial.
            Dictionary<string, string> dict_ = new Dictionary<string, string>();
            dict_.Add("Mission Script", "Arial");
            dict_.Add("Bebas Kai", "Arial");
            dict_.Add("Arial Rounded MT Bold", "Arial");

            _FontsForLanguage.Add(SystemLanguage.Russian, dict_);
            _FontsForLanguage.Add(SystemLanguage.ChineseSimplified, dict_);
            _FontsForLanguage.Add(SystemLanguage.ChineseTraditional, dict_);
            _FontsForLanguage.Add(SystemLanguage.Korean, dict_);
            _FontsForLanguage.Add(SystemLanguage.Vietnamese, dict_);
            _FontsForLanguage.Add(SystemLanguage.Turkish, dict_);
            _FontsForLanguage.Add(SystemLanguage.Thai, dict_);
        }

        private Font _activeFont;

        public void OnLocalizedStringsLoadedHandler()
        {
        }

        public bool HasSpecialFontForLanguage(SystemLanguage language, string fontName)
        {
            if (_FontsForLanguage.ContainsKey(language) && _FontsForLanguage[language].ContainsKey(fontName))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Callers should check HasSpecialFontForLanguage first. The indexers throw
        /// KeyNotFoundException for an unmapped language or font, and the null checks only catch
        /// mapped null values.
        /// </summary>
        public string GetSpecialFontForLanguage(SystemLanguage language, string fontName)
        {
            Dictionary<string, string> fontDict = _FontsForLanguage[language];

            if (fontDict == null)
                return fontName;
            string font = fontDict[fontName];
            if (font == null)
                return fontName;

            return font;
        }

        /// <summary>
        /// A primary hit has literal \n sequences turned into newlines and its tokens expanded,
        /// while a fallback hit only has its tokens expanded. A key missing from both tables
        /// returns "Key not found: " plus the key, and a warning is logged on every primary miss.
        /// </summary>
        public string GetString(string key)
        {
            if (_dataManager.LocalisedStrings.ContainsKey(key))
            {
                string result = _dataManager.LocalisedStrings[key];

                result = FixLineReturns(result);
                result = ProcessAnySubstrings(result);
                return result;
            }
            else
            {
                Debug.LogWarningFormat("Key: {0} not found for System Language {1}. Falling back to language: {2}", key, Language.ToString(), FallbackLanguage.ToString());

                if (_dataManager.LocalisedStringsFallback.ContainsKey(key))
                {
                    return ProcessAnySubstrings(_dataManager.LocalisedStringsFallback[key]);
                }
                else
                {
                    return string.Format("Key not found: {0}", key);
                }
            }
        }

        /// <summary>
        /// Turns the two characters backslash and n into one newline, so a\nb as stored becomes a,
        /// a line break, then b.
        /// </summary>
        public string FixLineReturns(string resultString)
        {
            return resultString.Replace("\\n", "\n");
        }

        /// <summary>
        /// Collects up to five tokens, each running from the first '&lt;' to the next '&gt;', and
        /// removes each from a working copy so the next search finds the next token. It then
        /// replaces every occurrence of each token in the original with GetString of its inner
        /// text, so "Hi &lt;name&gt;!" looks up "name". Tokens beyond the fifth stay as literal
        /// text.
        /// </summary>
        public string ProcessAnySubstrings(string translatedString)
        {
            string result = translatedString;
            string withoutMarkup = result;
            List<string> allMarkup = new List<string>();

            int cnt = 0;
            while (withoutMarkup.IndexOf('<') != -1 && withoutMarkup.IndexOf('>') != -1 && cnt < 5)
            {
                int start = withoutMarkup.IndexOf('<');
                // Uses the first '>' after the first '<'; stops when there is none.
                int end = withoutMarkup.IndexOf('>', start);
                if (end == -1)
                    break;
                int length = end - start + 1;

                allMarkup.Add(withoutMarkup.Substring(start, length));
                withoutMarkup = withoutMarkup.Remove(start, length);
                cnt++;
            }

            for (int i = 0; i < allMarkup.Count; ++i)
            {
                // Substring(1, Length - 2) strips the brackets: "<name>" has length 6, giving
                // Substring(1, 4) = "name".
                result = result.Replace(allMarkup[i], GetString(allMarkup[i].Substring(1, allMarkup[i].Length - 2)));
            }

            return result;
        }

        /// <summary>
        /// Checks only the primary table; DoesKeyExistInFallback checks the fallback.
        /// </summary>
        public bool DoesKeyExisit(string key)
        {
            if (key == null)
            {
                Debug.LogWarning("Null key passed to localisation manager!");
                return false;
            }
            return _dataManager.LocalisedStrings.ContainsKey(key);
        }

        public bool DoesKeyExistInFallback(string key)
        {
            if (key == null)
            {
                Debug.LogWarning("Null key passed to localisation manager!");
                return false;
            }
            return _dataManager.LocalisedStringsFallback.ContainsKey(key);
        }


        public const SystemLanguage FallbackLanguage = SystemLanguage.English;

        public bool GetShouldDisableBestFit()
        {
            // Covers Chinese as well as the two Chinese variants, a different set from the font
            // maps built in Initialize.
            return (Language == SystemLanguage.Japanese
                || Language == SystemLanguage.Chinese
                || Language == SystemLanguage.ChineseSimplified
                || Language == SystemLanguage.ChineseTraditional);
        }
    }
}
