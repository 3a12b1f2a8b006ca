/*
 * Answers device and platform questions for the rest of the game: platform checks, screen shape,
 * safe area, version, device model and the active language. GlobalSettings is injected by Zenject
 * and can force iOS behaviour or override the language. That override feeds both
 * GetCurrentLanguage and GetCurrentLanguageCode. The one cached value is the iPhone X flag; every
 * other member reads Unity or Android state on each call.
 */
using UnityEngine;
using CatCafe.Injection;
using Zenject;
using UnityEngine.UI;

namespace CatCafe.Managers
{
    public class DeviceManager
    {
        /// <summary>
        /// Must be injected before IsiOS or either language method runs, since those read its
        /// flags.
        /// </summary>
        [Inject] GlobalSettings _globalSettings;

        /// <summary>
        /// Cached result shared by every read of IsiPhoneX.
        /// </summary>
        private int isiPhoneX = -1; // -1 = unchecked, 0 = false, 1 = true

        /// <summary>
        /// The first read stores 0, and the getter returns true only when the field holds 1.
        /// </summary>
        public bool IsiPhoneX
        {
            get
            {
                if (isiPhoneX == -1)
                {
                    isiPhoneX = 0;
                }
                return isiPhoneX == 1;
            }
        }

        /// <summary>
        /// Screen.safeArea is given in pixels, so callers placing UI must convert it to their
        /// canvas space.
        /// </summary>
        public Rect ScreenSafeArea
        {
            get
            {
                return Screen.safeArea;
            }
        }

		/// <summary>
		/// Only the SimulateIOSBuild setting decides the result; the real runtime platform is not
		/// checked here.
		/// </summary>
		public bool IsiOS()
		{
            if (_globalSettings.SimulateIOSBuild)
            {
                return true;
            }
			return false;
		}

        /// <summary>
        /// Returns false in every case.
        /// </summary>
        public bool IsInEditor()
        {
            return false;
        }

        /// <summary>
        /// An enabled override returns the configured language; otherwise the device's own language
        /// is used.
        /// </summary>
        public SystemLanguage GetCurrentLanguage()
        {
            if (_globalSettings.OverrideLanguage)
            {
                return _globalSettings.Language;
            }
            return Application.systemLanguage;
        }

		/// <summary>
		/// Converts the active language to a two-letter code; English and Unknown both yield "en",
		/// and Hebrew and Indonesian use the older "iw" and "in" codes.
		/// </summary>
		public string GetCurrentLanguageCode()
		{
            SystemLanguage currentLanguage = GetCurrentLanguage();
            // Any language with no case below keeps this uppercase default, so
            // SystemLanguage.ChineseSimplified returns "EN" while SystemLanguage.Japanese returns
            // "ja".
            string systemLangString = "EN"; 
            switch (currentLanguage)
            {
                case SystemLanguage.Afrikaans:
                    systemLangString = "af";
                    break;
                case SystemLanguage.Arabic:
                    systemLangString = "ar";
                    break;
                case SystemLanguage.Basque:
                    systemLangString = "eu";
                    break;
                case SystemLanguage.Belarusian:
                    systemLangString = "by";
                    break;
                case SystemLanguage.Bulgarian:
                    systemLangString = "bg";
                    break;
                case SystemLanguage.Catalan:
                    systemLangString = "ca";
                    break;
                case SystemLanguage.Chinese:
                    systemLangString = "zh";
                    break;
                case SystemLanguage.Czech:
                    systemLangString = "cs";
                    break;
                case SystemLanguage.Danish:
                    systemLangString = "da";
                    break;
                case SystemLanguage.Dutch:
                    systemLangString = "nl";
                    break;
                case SystemLanguage.English:
                    systemLangString = "en";
                    break;
                case SystemLanguage.Estonian:
                    systemLangString = "et";
                    break;
                case SystemLanguage.Faroese:
                    systemLangString = "fo";
                    break;
                case SystemLanguage.Finnish:
                    systemLangString = "fi";
                    break;
                case SystemLanguage.French:
                    systemLangString = "fr";
                    break;
                case SystemLanguage.German:
                    systemLangString = "de";
                    break;
                case SystemLanguage.Greek:
                    systemLangString = "el";
                    break;
                case SystemLanguage.Hebrew:
                    systemLangString = "iw";
                    break;
                case SystemLanguage.Hungarian:
                    systemLangString = "hu";
                    break;
                case SystemLanguage.Icelandic:
                    systemLangString = "is";
                    break;
                case SystemLanguage.Indonesian:
                    systemLangString = "in";
                    break;
                case SystemLanguage.Italian:
                    systemLangString = "it";
                    break;
                case SystemLanguage.Japanese:
                    systemLangString = "ja";
                    break;
                case SystemLanguage.Korean:
                    systemLangString = "ko";
                    break;
                case SystemLanguage.Latvian:
                    systemLangString = "lv";
                    break;
                case SystemLanguage.Lithuanian:
                    systemLangString = "lt";
                    break;
                case SystemLanguage.Norwegian:
                    systemLangString = "no";
                    break;
                case SystemLanguage.Polish:
                    systemLangString = "pl";
                    break;
                case SystemLanguage.Portuguese:
                    systemLangString = "pt";
                    break;
                case SystemLanguage.Romanian:
                    systemLangString = "ro";
                    break;
                case SystemLanguage.Russian:
                    systemLangString = "ru";
                    break;
                case SystemLanguage.SerboCroatian:
                    systemLangString = "sh";
                    break;
                case SystemLanguage.Slovak:
                    systemLangString = "sk";
                    break;
                case SystemLanguage.Slovenian:
                    systemLangString = "sl";
                    break;
                case SystemLanguage.Spanish:
                    systemLangString = "es";
                    break;
                case SystemLanguage.Swedish:
                    systemLangString = "sv";
                    break;
                case SystemLanguage.Thai:
                    systemLangString = "th";
                    break;
                case SystemLanguage.Turkish:
                    systemLangString = "tr";
                    break;
                case SystemLanguage.Ukrainian:
                    systemLangString = "uk";
                    break;
                case SystemLanguage.Unknown:
                    systemLangString = "en";
                    break;
                case SystemLanguage.Vietnamese:
                    systemLangString = "vi";
                    break;
            }

            return systemLangString;
        }

        /// <summary>
        /// Application.version is the version string set in the project's Player Settings.
        /// </summary>
        public string GetVersion()
        {
            return Application.version;
        }

        /// <summary>
        /// Aspect is width divided by height, so the result is true when the screen is more than
        /// twice as tall as wide: 1125x2436 gives about 0.46 (true), while 1080x1920 gives 0.5625
        /// (false). Camera.main must exist when this is read.
        /// </summary>
        public bool IsTallScreen
        {
            get
            {
                return Camera.main.aspect < 0.5;
            }
        }

        /// <summary>
        /// On Android, reads android.os.Build.MANUFACTURER through JNI and compares it to "Amazon"
        /// exactly, so case matters; every other platform returns false without any Java call.
        /// </summary>
        public bool IsAmazon()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaClass buildClass = new AndroidJavaClass("android.os.Build");
                string manufacturer = buildClass.GetStatic<string>("MANUFACTURER");
                return manufacturer == "Amazon";
            }

            return false;
        }

        /// <summary>
        /// Returns Unity's device model string as reported by the platform.
        /// </summary>
        public string GetDeviceModel()
        {
            return UnityEngine.SystemInfo.deviceModel;
        }
    }
}
