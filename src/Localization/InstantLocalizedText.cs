/*
 * Writes the localized string for Key into a UI Text, or else a TextMesh, on the same object when
 * the component starts. The injected LocalizationManager supplies the string. It can also map the
 * current font to a language-specific one. For UI Text it may also turn off best-fit sizing. Font
 * settings are applied before the text is written. On the TextMesh path, the renderer material and
 * any ShadowedTextMesh are updated to match the new font.
 */
using UnityEngine;
using UnityEngine.UI;
using CatCafe.Managers;

namespace CatCafe.Localization {
public class InstantLocalizedText : MonoBehaviour{
        [Zenject.Inject]
        LocalizationManager _localizationManager;

        public bool ForceSingleLineForJPCH;
        public string Key;

        /// <summary>
        /// Set only after the UI Text path has applied its settings.
        /// </summary>
        private bool languageSettingsProcessed = false;

        private void Start() {
                LocalizeLabel();
        }

        private void UpdateLanguageSettings() {
                // Returns early if injection gave no manager or the Text settings were already
                // applied.
                if (_localizationManager == null || languageSettingsProcessed) {
                        return;
                }

                Text text = GetComponent<Text>();
                if (text != null) {
                        // Best fit is turned off only when three things hold: the label wraps, it
                        // is not flagged ForceSingleLineForJPCH, and the manager asks for it.
                        // Vertical overflow then lets extra lines extend past the rect instead of
                        // shrinking the text.
                        if (!ForceSingleLineForJPCH && text.horizontalOverflow == HorizontalWrapMode.Wrap && 
                                        _localizationManager.GetShouldDisableBestFit()) {

                                text.resizeTextForBestFit = false;
                                text.verticalOverflow = VerticalWrapMode.Overflow;
                        }

                        // The current font is identified by its first font name. The manager
                        // decides whether the active language maps that name to another font.
                        if (_localizationManager.HasSpecialFontForLanguage(_localizationManager.Language, text.font.fontNames[0])) {
                                string fontName = _localizationManager.GetSpecialFontForLanguage(_localizationManager.Language, 
                                                text.font.fontNames[0]);

                                // Arial is a built-in resource, so it needs GetBuiltinResource.
                                // Any other name is loaded by path from a Resources folder.
                                if (fontName == "Arial") {
                                        text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
                                } else {
                                        text.font = Resources.Load<Font>(fontName);
                                }
                        }

                        languageSettingsProcessed = true;
                } else {
                        TextMesh textMesh = GetComponent<TextMesh>();

                        if (_localizationManager.HasSpecialFontForLanguage(_localizationManager.Language, textMesh.font.fontNames[0])) {
                                string fontName = _localizationManager.GetSpecialFontForLanguage(_localizationManager.Language, 
                                                textMesh.font.fontNames[0]);

                                if (fontName == "Arial") {
                                        textMesh.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
                                }
                                else {
                                        textMesh.font = Resources.Load<Font>(fontName);
                                }

                                // A TextMesh renders through its renderer's material, so the
                                // material must follow the new font. Without this, glyphs would
                                // come from the old font's texture.
                                textMesh.GetComponentInChildren<MeshRenderer>().material = textMesh.font.material;

                                // A shadow copy on the same object gets the same font so it
                                // matches the main text.
                                ShadowedTextMesh shadowedTextMesh = GetComponent<ShadowedTextMesh>();

                                if (shadowedTextMesh != null) {
                                        shadowedTextMesh.SetShadowFont(textMesh.font);
                                }
                        }
                }
        }

        /// <summary>
        /// Font settings are applied first, then the string goes to whichever of Text or TextMesh
        /// is present, with Text checked first.
        /// </summary>
        private void LocalizeLabel() {
                UpdateLanguageSettings();

                Text text = GetComponent<Text>();

                if (text != null) {
                        text.text = _localizationManager.GetString(Key);
                } else {
                        TextMesh textMesh = GetComponent<TextMesh>();
                        textMesh.text = _localizationManager.GetString(Key);
                }
        }
}

}
