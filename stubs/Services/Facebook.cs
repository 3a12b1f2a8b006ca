// Stand-in for the Facebook SDK for Unity (Facebook.Unity): no network. A login answers with a
// local user id and token so the account code runs; the graph call for the profile name answers
// with a local name; app events are printed.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE,
    }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; }
        public string UserId { get; }

        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }
    }

    class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
    }

    public static class FB
    {
        const string LocalUserId = "local-facebook-user";
        const string LocalUserName = "Local Player";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(InitDelegate onInitComplete)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            // Ignores the permissions, shows no dialog and always succeeds with a fixed user id;
            // the SDK's login can fail or be cancelled.
            AccessToken.CurrentAccessToken = new AccessToken(Guid.NewGuid().ToString("N"), LocalUserId);
            var result = new Result();
            result.ResultDictionary["user_id"] = LocalUserId;
            result.ResultDictionary["access_token"] = AccessToken.CurrentAccessToken.TokenString;
            callback?.Invoke(result);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// Answers only /me paths and ignores the method and form data; the SDK sends every query
        /// to the Graph API.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData)
        {
            var result = new Result();
            if (!IsLoggedIn)
                result.Error = "Not logged in";
            else if (query.StartsWith("/me"))
            {
                result.ResultDictionary["id"] = AccessToken.CurrentAccessToken.UserId;
                result.ResultDictionary["name"] = LocalUserName;
            }
            else
                result.Error = "Unknown graph path " + query;
            callback?.Invoke(result);
        }

        public static void ActivateApp()
        {
            UnityEngine.Debug.Log("[Facebook stand-in] ActivateApp");
        }

        /// <summary>
        /// Only logs, where the SDK sends the purchase event.
        /// </summary>
        public static void LogPurchase(float logPurchase, string currency, Dictionary<string, object> parameters)
        {
            UnityEngine.Debug.Log($"[Facebook stand-in] LogPurchase {logPurchase} {currency} {string.Join(", ", parameters ?? new Dictionary<string, object>())}");
        }
    }
}
