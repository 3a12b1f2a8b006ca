/*
 * Shows one news story in the hub UI: a title, a date, an image fetched from a URL, body text and
 * an optional button that opens a link. Instances are built through the nested Factory, which
 * hands over the injected platform server, calls Setup to fill the UI and then
 * CheckLanguageSpecifics to set fonts and best-fit for the current language. Awake looks up the
 * child Text, Image and CustomButton components by name, so they are found before Setup uses them.
 * The image loads in a coroutine only while the platform server reports being online; otherwise,
 * or when the image string is empty, the image object is hidden.
 */
using Runaway.Extensions;
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UPlatform;
using CatCafe.UI.UIButton;
using CatCafe.Instances;
using CatCafe.Data;
using CatCafe.Managers;

namespace CatCafe.Hub
{
    public class NewsItem : MonoBehaviour
    {
        public class Factory : Factory<NewsItem>
        {
            LocalizationManager _localizationManager;
            PlatformServer<WorldInstance, CatCafePublicData> _platformServer;

            [Inject]
            private void Intialize(LocalizationManager localizationManager, PlatformServer<WorldInstance, CatCafePublicData> platformServer)
            {
                _localizationManager = localizationManager;
                _platformServer = platformServer;
            }

            /// <summary>
            /// The server is assigned before Setup because Setup may call StartLoadingStoryImage,
            /// which reads _platformServer.IsOnline().
            /// </summary>
            public NewsItem Create(string title, DateTime date, string image, string body, string buttonText, string buttonURL, bool buttonIsActive, Transform parentTransform = null)
            {
                var instance = Create();

                instance._platformServer = _platformServer;

                instance.Setup(title, date, image, body, buttonText, buttonURL, buttonIsActive, parentTransform);

                // The localization manager is passed in here because NewsItem keeps no reference
                // of its own to it.
                instance.CheckLanguageSpecifics(_localizationManager);

                return instance;
            }
        }

        private PlatformServer<WorldInstance, CatCafePublicData> _platformServer;

        private Text _titleText;
        private Text _dateText;
        private Image _storyImage;
        private Text _bodyText;
        private CustomButton _customButton;
        private Text _buttonText;
        private string _buttonURL;

        /// <summary>
        /// Public state for other code; LoadedNewsImage turns true only after LoadStoryImage has
        /// assigned the downloaded sprite.
        /// </summary>
        public string ImageURL = null;

        public bool LoadedNewsImage = false;

        private void Awake()
        {
            GetReferences();
        }

        private void GetReferences()
        {
            _titleText = transform.SearchForNamedChild<Text>("StoryTitle");
            _dateText = transform.SearchForNamedChild<Text>("StoryDate");
            _storyImage = transform.SearchForNamedChild<Image>("StoryImage");
            _bodyText = transform.SearchForNamedChild<Text>("StoryBody");
            _customButton = transform.SearchForNamedChild<CustomButton>("Button");
            // The button label is searched under the button itself, not under the whole item.
            _buttonText = _customButton.transform.SearchForNamedChild<Text>("Text");
        }

        public void Setup(string title, DateTime date, string image, string body, string buttonText, string buttonURL, bool buttonIsActive, Transform parentTransform)
        {
            _titleText.text = title;
            _dateText.text = date.ConvertDateTimeToDDMMYY();

            ImageURL = image;

            // Only an exactly empty string hides the image; a null image does not equal
            // string.Empty, so it is passed on to StartLoadingStoryImage.
            if (image != string.Empty)
            {
                StartLoadingStoryImage(image);
            }
            else
            {
                _storyImage.gameObject.SetActive(false);
            }

            _bodyText.text = body;
            _buttonText.text = buttonText;

            // When the button is active, RegisterEvent replaces its whole UnityEvent, so calling
            // Setup again does not stack click handlers.
            if (buttonIsActive)
            {
                _customButton.gameObject.SetActive(true);
                _buttonURL = buttonURL;

                _customButton.RegisterEvent(HandleButtonClicked);
            }
            else
            {
                _customButton.gameObject.SetActive(false);
            }

            //If the parent transform has been specified, then reparenting at runtime is required.
            if (parentTransform != null)
            {
                // With worldPositionStays set to false, the item keeps its local position,
                // rotation and scale under the new parent instead of its world placement.
                transform.SetParent(parentTransform, false);
            }
        }

        public void CheckLanguageSpecifics(LocalizationManager localizationManager)
        {
            // Best fit is turned on for all three texts unless the localization manager reports
            // that it should be disabled.
            _bodyText.resizeTextForBestFit = _buttonText.resizeTextForBestFit = _titleText.resizeTextForBestFit = !localizationManager.GetShouldDisableBestFit();
            // When the current language swaps out "Arial Rounded MT Bold", a returned path of
            // "Arial" means Unity's built-in Arial.ttf. Any other path is loaded from Resources,
            // which yields null if nothing is found there.
            if (localizationManager.HasSpecialFontForLanguage(localizationManager.Language, "Arial Rounded MT Bold"))
            {
                var fontPath = localizationManager.GetSpecialFontForLanguage(localizationManager.Language, "Arial Rounded MT Bold");                
                _bodyText.font = _buttonText.font = _titleText.font = fontPath == "Arial" ? Resources.GetBuiltinResource<Font>("Arial.ttf") : Resources.Load<Font>(fontPath);
            }
        }

        void HandleButtonClicked()
        {
            Application.OpenURL(_buttonURL);
        }

        public void StartLoadingStoryImage(string url)
        {
            if (_platformServer.IsOnline())
            {
                StartCoroutine(LoadStoryImage(url));
            }
            else
            {
                _storyImage.gameObject.SetActive(false);
            }
        }

        IEnumerator LoadStoryImage(string url)
        {
            // A zero-length fade to alpha 0 hides the image at once, so nothing shows while the
            // request runs; after it yields, the image fades in over half a second.
            _storyImage.DOFade(0, 0);

            using (WWW test = new WWW(url))
            {
                yield return test;

                _storyImage.DOFade(1, 0.5f);
                Texture2D newTexture = test.texture;
                // The sprite covers the whole texture with a centred pivot, and preserveAspect
                // keeps it from being stretched to fit its frame.
                Sprite newSprite = Sprite.Create(newTexture, new Rect(Vector2.zero, new Vector2(newTexture.width, newTexture.height)), new Vector2(0.5f, 0.5f));
                _storyImage.sprite = newSprite;
                _storyImage.preserveAspect = true;

                LoadedNewsImage = true;
            }

            yield return 0;
        }
    }
}
