/*
 * Wraps the Facebook SDK for login, profile name, app activation and purchase logging. Login first
 * initialises the SDK if needed and calls itself again. It then reuses a valid existing session or
 * shows the read-permission login dialog, and reports through one of its three callbacks.
 * ProfileName is filled in the background after each successful login and cleared by Logout.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using System;

namespace CatCafe.Managers
{
    public class FacebookManager
    {
        public bool IsInitialized => FB.IsInitialized;
        /// <summary>
        /// Checks initialisation first so the login flag is never read from an uninitialised SDK.
        /// </summary>
        public bool IsLoggedIn => FB.IsInitialized && FB.IsLoggedIn;
        public string ProfileName { get; private set; } = null;

        static readonly List<string> facebookPermissions = new List<string>() { "public_profile", "email" };
        public void Login(Action<string, string> onLoginSuccessful, Action onLoginCancelled, Action onLoginFailed)
        {
            Debug.Log("Account is registered with facebook, attempt facebook login");
            // Check facebook stuff
            if (FB.IsInitialized == false)
            {
                // The init callback retries the whole Login, so once the SDK is ready the session
                // and dialog checks below run as usual.
                FB.Init(() =>
                {
                    if (FB.IsInitialized) // try again now
                    {
                        Login(onLoginSuccessful, onLoginCancelled, onLoginFailed);
                    }
                    else
                    {
                        Debug.Log("Failed to initialize facebook SDK");
                        onLoginFailed?.Invoke();
                    }
                });
            }
            else
            {
                if (FB.IsLoggedIn && AreFacebookAuthCredentialsOK())
                {
                    Debug.Log("Facebook already logged in");
                    // The name request completes later, so ProfileName may still be null when
                    // onLoginSuccessful fires.
                    GetProfileName((string name) =>
                    {
                        ProfileName = name;
                    });
                    onLoginSuccessful?.Invoke(AccessToken.CurrentAccessToken.UserId, AccessToken.CurrentAccessToken.TokenString);
                }
                else
                {
                    Debug.Log("Facebook not logged in, OR credentials not OK - prompt user to login with facebook");
                    FB.LogInWithReadPermissions(facebookPermissions, (ILoginResult result) =>
                    {
                        // Any outcome that leaves the SDK logged out, including an error, is
                        // reported as a cancel; onLoginFailed is used only when the SDK fails to
                        // initialise.
                        if (FB.IsLoggedIn)
                        {
                            Debug.Log("Facebook successfully logged in");
                            // Only a fresh dialog login logs activation; reusing an existing
                            // session does not.
                            LogAppActivationEvent();
                            GetProfileName((string name) =>
                            {
                                ProfileName = name;
                            });
                            onLoginSuccessful?.Invoke(AccessToken.CurrentAccessToken.UserId, AccessToken.CurrentAccessToken.TokenString);
                        }
                        else
                        {
                            Debug.Log("Facebook login cancelled");
                            onLoginCancelled?.Invoke();
                        }
                    });
                }
            }
        }

        public void Logout()
        {
            ProfileName = null;
            FB.LogOut();
        }


        public void GetProfileName(Action<string> onFacebookNameRetrieved)
        {
            FB.API("/me?fields=name", HttpMethod.GET, (result) =>
            {
                string name = null;
                // On an API error the callback still runs, with a null name.
                if (result.Error == null)
                {
                    name = result.ResultDictionary["name"].ToString();
                }
                onFacebookNameRetrieved(name);
            }, null);
        }

        public void LogAppActivationEvent()
        {
            if (IsLoggedIn)
            {
                FB.ActivateApp();
            }
        }

        public void LogIAPEvent(double price, string currency, string SKU, string id)
        {
            if (IsLoggedIn)
            {
                var parameters = new Dictionary<string, object>()
                {
                    { "SKU", SKU },
                    { "ShopPackID", id }
                };

                // The price is narrowed from double to float for the SDK call.
                FB.LogPurchase((float)price, currency, parameters);
            }
        }

        private bool AreFacebookAuthCredentialsOK()
        {
            var accessToken = Facebook.Unity.AccessToken.CurrentAccessToken;
            if (accessToken == null)
                return false;

            // A token with an empty token string or user id counts as logged out, which sends
            // Login to the dialog.
            if (string.IsNullOrEmpty(accessToken.TokenString) || string.IsNullOrEmpty(accessToken.UserId))
                return false;

            return true;
        }
    }
}
