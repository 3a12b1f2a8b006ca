/*
 * Fills a UI Text or a TextMesh on the same GameObject with strings from LocalizationManager.
 * Before any text is written, UpdateLanguageSettings can turn off best fit and swap the font for
 * the current language. Start localizes at once only for non-dynamic labels with InstantLocalize
 * set. Other labels wait for UpdateLabel, SetKeyAndUpdate, HandleLocalizedStringsLoaded or
 * FormatLabel, which can fill format placeholders with localized values.
 */
using System;
using CatCafe.Managers;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

namespace CatCafe.Localization
{
    public class LocalizedText : MonoBehaviour
    {

        private LocalizationManager _localizationManager;

        public string Key;
        public bool InstantLocalize;
        /// <summary>
        /// Dynamic labels skip localization in Start because their text is set later through the
        /// public methods.
        /// </summary>
        public bool IsDynamic;
        public bool ForceSingleLineForJPCH;
        private bool languageSettingsProcessed;

        [Inject]
        private void Initialize(LocalizationManager localizationManager)
        {
            _localizationManager = localizationManager;
        }

        private void Start()
        {
            UpdateLanguageSettings();

            if (IsDynamic)
            {
                return;
            }

            if (InstantLocalize)
                LocalizeLabel();
        }

        private void UpdateLanguageSettings()
        {
            // Does nothing until a manager is injected or set through SetupManagers; the Text
            // branch marks the settings done so later calls return early.
            if (_localizationManager == null || languageSettingsProcessed)
            {
                return;
            }

            var text = GetComponent<Text>();
            if (text != null)
            {
                // For wrapping Text, when the manager asks to disable best fit, the text keeps its
                // set size and may run past the box vertically; ForceSingleLineForJPCH skips this.
                if (!ForceSingleLineForJPCH && text.horizontalOverflow == HorizontalWrapMode.Wrap && _localizationManager.GetShouldDisableBestFit())
                {
                    text.resizeTextForBestFit = false;
                    text.verticalOverflow = VerticalWrapMode.Overflow;
                }

                // The first font name of the current font is the lookup key; the replacement named
                // "Arial" is loaded from Unity's built-ins, any other from Resources.
                if (_localizationManager.HasSpecialFontForLanguage(_localizationManager.Language, text.font.fontNames[0]))
                {
                    var fontName = _localizationManager.GetSpecialFontForLanguage(_localizationManager.Language, text.font.fontNames[0]);
                    text.font = (fontName == "Arial") ? Resources.GetBuiltinResource<Font>("Arial.ttf") : Resources.Load<Font>(fontName);
                }
                languageSettingsProcessed = true;
            }
            else
            {
                var textMesh = GetComponent<TextMesh>();
                if (_localizationManager.HasSpecialFontForLanguage(_localizationManager.Language, textMesh.font.fontNames[0]))
                {
                    var fontName = _localizationManager.GetSpecialFontForLanguage(_localizationManager.Language, textMesh.font.fontNames[0]);
                    textMesh.font = (fontName == "Arial") ? Resources.GetBuiltinResource<Font>("Arial.ttf") : Resources.Load<Font>(fontName);
                    // A TextMesh draws with its font's material, so the child renderer's material
                    // must change along with the font.
                    textMesh.GetComponentInChildren<MeshRenderer>().material = textMesh.font.material;
                    var shadowTextMesh = GetComponent<ShadowedTextMesh>();
                    if (shadowTextMesh != null)
                    {
                        // A shadow copy of the text gets the same font so it matches the main
                        // text.
                        shadowTextMesh.SetShadowFont(textMesh.font);
                    }
                }
            }
        }

        public void SetupManagers(LocalizationManager localizationManager)
        {
            _localizationManager = localizationManager;
        }

        void LocalizeLabel()
        {
            UpdateLanguageSettings();
            // UI Text is preferred; without it the GameObject must have a TextMesh.
            var text = GetComponent<Text>();

            if (text != null)
                text.text = _localizationManager.GetString(Key);
            else
                GetComponent<TextMesh>().text = _localizationManager.GetString(Key);
        }

        private void SetLabelText(string finalText)
        {
            UpdateLanguageSettings();
            var text = GetComponent<Text>();

            if (text != null)
                text.text = finalText;
            else
                GetComponent<TextMesh>().text = finalText;
        }

        public void HandleLocalizedStringsLoaded()
        {
            LocalizeLabel();
        }

        public void UpdateLabel()
        {
            LocalizeLabel();
        }

        public void SetKeyAndUpdate(string key)
        {
            Key = key;
            UpdateLabel();
        }

        public bool DoesKeyExisit(string key)
        {
            return _localizationManager.DoesKeyExisit(key);
        }

        public bool DoesKeyExistInFallback(string key)
        {
            return _localizationManager.DoesKeyExistInFallback(key);
        }

        public void FormatLabel(params string[] vs)
        {
            // The first element is the string key and the rest are placeholder values, so vs needs
            // at least one element. For example, ("K", "X", "5") with only "X" known gives
            // string.Format(GetString("K"), GetString("X"), "5").
            Key = vs[0];

            string baseString = _localizationManager.GetString(Key);
            string[] replacementKeys = new string[vs.Length-1];
            string[] replacementValues = new string[vs.Length-1];
            Array.Copy(vs, 1, replacementKeys, 0, vs.Length-1);

            for (int i = 0; i < replacementKeys.Length; ++i)
            {
                // A value found in the main or the fallback table is translated; any other value
                // is inserted as written.
                if (DoesKeyExisit(replacementKeys[i]) || DoesKeyExistInFallback(replacementKeys[i]))
                {
                    replacementValues[i] = _localizationManager.GetString(replacementKeys[i]);
                }
                else
                {
                    replacementValues[i] = replacementKeys[i];
                }
            }

            string finalText = string.Format(baseString, replacementValues);

            SetLabelText(finalText);
        }

        public void OnDestroy()
        {
            if (_localizationManager != null)
            {
                // Detaches HandleLocalizedStringsLoaded from the manager's load event when a
                // manager was set.
                _localizationManager.OnLocalizedStringsLoaded -= HandleLocalizedStringsLoaded;
            }
        }
    }
}
