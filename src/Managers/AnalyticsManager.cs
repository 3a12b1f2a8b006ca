/*
 * Sends game events to Firebase Analytics and, for shop purchases, revenue events to Adjust and
 * Facebook. Every send is gated by ShouldSendAnalytics, which compares the build number with a
 * maximum from the platform settings and can mute editor runs. After SetItsTheFirstLoad is called,
 * a fixed set of events is logged a second time under an "fl_" prefix until the goalId_t_assign1
 * event arrives. UpdateAllCurrencies copies inventory balances into Firebase user properties.
 */
using UnityEngine;
using Firebase.Analytics;
using System.Collections.Generic;
using CatCafe.Enums;
using CatCafe.Injection;
using Zenject;
using com.adjust.sdk;

namespace CatCafe.Managers
{
    public class AnalyticsManager
    {
        /// <summary>
        /// Read from PlatformSettingsManager on every access rather than cached.
        /// </summary>
        public float MaxVersionForAnalytics => _platformSettingsManager.MaxAnalyticsBuild;

        private DeviceManager _deviceManager;
        private GlobalSettings _globalSettings;
        private FacebookManager _facebookManager;
        private PlayerAccountManager _playerAccountManager;
        private PlatformSettingsManager _platformSettingsManager;
        private WorldManager _worldManager;

        public const TrackedEvent PurchaseEvent = TrackedEvent.ShopPurchase;

        [Inject]
        void Initialise(DeviceManager deviceManager, GlobalSettings globalSettings, FacebookManager facebookManager, PlayerAccountManager playerAccountManager, PlatformSettingsManager platformSettingsManager, WorldManager worldManager)
        {
            _deviceManager = deviceManager;
            _globalSettings = globalSettings;
            _facebookManager = facebookManager;
            _playerAccountManager = playerAccountManager;
            _platformSettingsManager = platformSettingsManager;
            _worldManager = worldManager;
            // The Firebase user id is set once, from the account id held when injection runs.
            FirebaseAnalytics.SetUserId(_playerAccountManager.AccountID);
        }

        Currency[] _trackedCurrencies = { Currency.HC, Currency.SC, Currency.Tokens };
        /// <summary>
        /// These names are compared with the final event name, which may come from a
        /// SpecialEventName entry, so the goal ids can match events passed that way.
        /// </summary>
        List<string> _firstLoadTrackedEvents = new List<string>() { TrackedEvent.NewGameCreated.ToString(), TrackedEvent.PreGDPR.ToString(), TrackedEvent.PostGDPR.ToString(), TrackedEvent.LoadGameScene.ToString(), TrackedEvent.PostLoadGameScene.ToString(), "goalId_t_adopt_001", "goalId_t_assign1" };
        string _firstLoadPrefix = "fl_";
        /// <summary>
        /// Stays false until SetItsTheFirstLoad is called, and is cleared again by the
        /// goalId_t_assign1 event.
        /// </summary>
        bool _isFirstLoad = false;


        /// <summary>
        /// Returns whether or not we should send analytics, based on the MaxVersionForAnalytics property.
        /// It checks the platform server settings for the maximum version.
        /// </summary>
        public bool ShouldSendAnalytics()
        {
            // Example: in the editor with MuteEditorAnalytics set, nothing is sent whatever the
            // build number; otherwise build 120 against a maximum of 125 sends, and build 126 does
            // not.
            if (_deviceManager.IsInEditor() && _globalSettings.MuteEditorAnalytics) return false;
            if (_globalSettings.BuildNumber <= MaxVersionForAnalytics)
                return true;
            return false;
        }

        public void LogAnalytic(TrackedEvent thisEvent, Dictionary<string, string> data = null)
        {
            if (ShouldSendAnalytics())
            {
                var parameters = new List<Parameter>();

                string parsedEvent = thisEvent.ToString();

                if (data != null)
                {
                    foreach (var pair in data)
                    {
                        // A SpecialEventName entry replaces the enum name as the Firebase event
                        // name and is not sent as a parameter.
                        if (pair.Key != "SpecialEventName")
                        {
                            var newParameter = new Parameter(pair.Key, pair.Value);

                            parameters.Add(newParameter);
                        }
                        else
                        {
                            parsedEvent = pair.Value;
                        }
                    }
                }
                else
                {
                    // A null dictionary still produces one placeholder parameter, so the event
                    // never goes out without parameters.
                    parameters.Add(new Parameter("1", "Data was null"));
                }

                Parameter[] pArray = parameters.ToArray();

                Debug.Log("Logging analytic event: " + parsedEvent);
                FirebaseAnalytics.LogEvent(parsedEvent, pArray);

                // Example: while first load is active, LoadGameScene is logged as both
                // LoadGameScene and fl_LoadGameScene, with the same parameters.
                if (_isFirstLoad)
                {
                    //1st session specific events
                    if (_firstLoadTrackedEvents.Contains(parsedEvent))
                    {
                        FirebaseAnalytics.LogEvent(_firstLoadPrefix + parsedEvent, pArray);
                        Debug.Log("Logging analytic event: " + _firstLoadPrefix + parsedEvent);
                        //No longer first load after the first quest is finish
                        if (parsedEvent == "goalId_t_assign1")
                        {
                            _isFirstLoad = false;
                        }
                    }

                }

                // Checks the enum value, not the overridden name, so a purchase renamed through
                // SpecialEventName still reports revenue.
                if (thisEvent == TrackedEvent.ShopPurchase)
                {
                    if (data != null && data.ContainsKey("ShopPackID") && data.ContainsKey("ShopPackPrice") && data.ContainsKey("CurrencyCode") && data.ContainsKey("SKU"))
                    {
                        var id = data["ShopPackID"];
                        var sku = data["SKU"];
                        // float.Parse uses the current culture and throws on text it cannot parse,
                        // which ends this method before Adjust and Facebook are called.
                        var price = float.Parse(data["ShopPackPrice"]);
                        var currencyCode = data["CurrencyCode"];
                        if (data.ContainsKey("AdjustToken"))
                        {
                            var token = data["AdjustToken"];
                            // A "-" token skips Adjust while still allowing the Facebook purchase
                            // log below.
                            if (token != "-")
                            {
                                Debug.Log("Logging purchase id: " + id);
                                AdjustEvent surveyEvent = new AdjustEvent(token);

                                surveyEvent.setRevenue(price, currencyCode);
                                Adjust.trackEvent(surveyEvent);
                            }
                        }

                        if (_facebookManager.IsLoggedIn)
                        {
                            _facebookManager.LogIAPEvent(price, currencyCode, sku, id);
                        }
                    }
                    else
                    {
                        Debug.Log("No purchase ID for purchase event");
                    }
                }
            }
        }

        public void UpdateAllCurrencies()
        {
            if (ShouldSendAnalytics())
            {
                foreach (var currency in _trackedCurrencies)
                {
                    // Reads balances from the current world's inventory; each amount is stored as
                    // a string, keyed by the currency enum name.
                    var amount = _worldManager.GetInventory().GetCurrency(currency);
                    UpdateCurrency(currency, amount);
                }
            }
        }

        public void SetItsTheFirstLoad()
        {
            _isFirstLoad = true;
        }

        private void UpdateCurrency(Currency currency, long amount)
        {
            FirebaseAnalytics.SetUserProperty(currency.ToString(), amount.ToString());
        }
    }
}
