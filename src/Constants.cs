/*
 * Central table of server endpoint paths, cache file names, account type codes and error codes,
 * plus the helper that derives per-device cache file names. Endpoint paths are built from APINAME
 * when the type initialises. Most CacheFileNames entries come from HashedFileName at the same
 * point, so those names stay fixed for the rest of the process.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Every path in UrlEndpoints begins with "/" + APINAME + "/api/", so SETTINGS resolves to
/// "/catcafe/api/settings". GETUSER and SAVEUSER share one path, so a lookup by key alone gives the
/// same URL for both.
/// </summary>
public static class Constants
{
    //api name
    public const string APINAME = "catcafe";

    //url endpoints
    public static Dictionary<string, string> UrlEndpoints = new Dictionary<string, string>()
        {
            { "SETTINGS",      "/" + Constants.APINAME + "/api/settings"},
            {"LOGIN",          "/" + Constants.APINAME + "/api/loginNative"},
            {"GETUSER",        "/" + Constants.APINAME + "/api/user"},
            {"SAVEUSER",       "/" + Constants.APINAME + "/api/user"},
            {"CONFIRM_IAP",    "/" + Constants.APINAME + "/api/bank/confirmTransaction"},
            {"CLOSE_IAP",      "/" + Constants.APINAME + "/api/bank/closeTransaction"},
            {"LOG",            "/" + Constants.APINAME + "/api/log"},
            {"ADD_ACCOUNT",    "/" + Constants.APINAME + "/api/account/add"},
            {"SPEND_HC",       "/" + Constants.APINAME + "/api/hc/spend"},
            {"ADD_HC",         "/" + Constants.APINAME + "/api/hc/earn"},
            {"INIT_HC",        "/" + Constants.APINAME + "/api/hc/initialise"},
            {"CHECK_MAILBOX",  "/" + Constants.APINAME + "/api/mailbox"},
            {"SUBSCRIBE",      "/" + Constants.APINAME + "/api/subscribe"},
            {"SESSION",        "/" + Constants.APINAME + "/api/session"},
            {"RECOVER_USER",   "/" + Constants.APINAME + "/api/user/findByDeviceId"},
        };


    //caching options
    public const bool ENCRYPT_CACHE = true;
    public const int MIN_OFFLINE_TIME = 30;
    /// <summary>
    /// Entries built with HashedFileName depend on the device identifier and so differ between
    /// devices. PRIOR_SAVE and OFFLINE are literal names that are the same on every device. Every
    /// value begins with "/".
    /// </summary>
    public static Dictionary<string, string> CacheFileNames = new Dictionary<string, string>()
        {
            { "JSON_DATA",   HashedFileName("jsonData") },
            { "SETTINGS",    HashedFileName("settings") },
            { "LOGIN_DATA",  HashedFileName("loginData") },
            { "USER_DATA",   HashedFileName("userData") },
            { "SPEND_HC",    HashedFileName("spendHC") },
            { "ADD_HC",      HashedFileName("addHC") },
            { "INIT_HC",     HashedFileName("initHC") },
            { "MARK_READ",   HashedFileName("markRead") },
            { "ERROR_LOG",   HashedFileName("errorLog") },
            //extra files
            { "PRIOR_SAVE",  "/save.performed" },
            { "OFFLINE",     "/offline.save" },
        };

    /// <summary>
    /// Codes start at 1 and nothing is named 0, so a default-initialised AccountTypes field holds
    /// an unnamed value.
    /// </summary>
    public enum AccountTypes
    {
        MOBAGE = 1,
        FACEBOOK = 2,
        GOOGLE_PLAY = 3,
        GAME_CENTER = 4,
        LCD = 5,
        GUEST = 6,
        AMAZON = 7,
        TWITTER = 8,
    }

    //error codes
    public enum errors
    {
        ERROR_UNKNOWN = 0,
        ERROR_SESSION_REGAINED = 1,
        ERROR_OAUTH_TOKEN_CLIENT_ERROR = 2,
        ERROR_GAME_SETTINGS_NOT_FOUND = 3,
        ERROR_MAILIBOX_NOT_FOUND = 4,
        ERROR_MAILITEM_NOT_FOUND = 5,
        ERROR_USER_NOT_FOUND_IN_OUATH = 6,
        ERROR_SOCIAL_ACCOUNT_COULD_NOT_BE_REMOVED = 7,
        ERROR_MAILITEM_RECEPIENT_NOT_FOUND = 8,
        ERROR_SOCIAL_ACCOUNT_EXISTS = 9,
        ERROR_ACCOUNT_TYPE_NOT_SPECIFIED = 10,
        ERROR_OAUTH_CLIENT_NOT_FOUND = 11,
        ERROR_ACCOUNT_NOT_FOUND_TO_CLAIM = 12,
        ERROR_BANK_PARAMS_NOT_FOUND = 13,
        ERROR_BANK_TRANS_NOT_FOUND = 14,
        ERROR_CREATING_NEW_USER_ACCOUNT = 15,
        ERROR_PARAMS_INCORRECT = 16,
        ERROR_UPDATING_SESSION = 17,
        ERROR_UPDATING_USER = 18,
        ERROR_CREATING_LOG = 19,
        ERROR_CREATING_MAILITEM = 20,
        ERROR_UPDATING_FRIENDS = 21,
        ERROR_CURRENCY_NOT_FOUND = 22,
        ERROR_GAME_IN_MAINTENANCE = 23,
        ERROR_USER_MAINTENANCE = 24,
        ERROR_RELOAD = 25,
        ERROR_SAVING_CERT = 26,
        ERROR_LOADING_CERT = 27,
        ERROR_BANK_TRANS_NOT_SAVED = 28,
        ERROR_INCORRECT_SEQUENCE = 29,
        ERROR_USERGAME_MAINTENANCE = 30,
        ERROR_LOGGING_API_CALL = 31,
        ERROR_SAVE_DATA_EMPTY = 32,
        ERROR_FACEBOOK_LOGIN_FAILED = 33,
        ERROR_MIGRATION_FAILED = 34,
        ERROR_BANK_TRANS_CONFIRM_FAILED = 35,
        ERROR_SOCIAL_ACCOUNT_EXISTS_UNMOVABLE = 36,
        ERROR_INVALID_COUPON = 37,
        ERROR_AUTH_DATA_UPDATE_REQUIRED = 38,
        ERROR_BANK_TRANS_ALREADY_CONSUMED = 39,
        ERROR_DESERIALISING_ON_RESUME = 40,
        /// <summary>
        /// The OFFLINE_* codes 41 to 43 share the numbering with the server errors, and numbering
        /// resumes at 44 after them.
        /// </summary>
        OFFLINE_OK = 41,
        OFFLINE_ERROR = 42,
        OFFLINE_NOPE = 43,
        /// <summary>
        /// Shares the value 2 with ERROR_OAUTH_TOKEN_CLIENT_ERROR, so the two names compare equal
        /// and a raw code of 2 matches both.
        /// </summary>
        ERROR_NO_AUTH = 2,
        ERROR_NO_PLAYER = 44,
        MALFORMED_DATA = 45,
        MISSING_REQUIRED_FIELDS = 46,
        KEY_EXHAUSTION = 47,
        ERROR_NO_AUTH_FB = 48,
        ERROR_INVALID_AUTH_FB = 49,
        ERROR_AUTH_EXHAUSTION_FB = 50,
        ERROR_NO_MAIL = 51,
        ERROR_FACEBOOK_LOGIN_FAKE_STATUS = 52,
    }

    /// <summary>
    /// Returns "/" + the lowercase hex MD5 of (device identifier + type) + ".save". MD5 yields 16
    /// bytes and "x2" writes each as two hex digits (byte 10 becomes "0a"), so the name is 32 hex
    /// characters plus slash and extension, 38 characters in all.
    /// </summary>
    static string HashedFileName(string type)
    {
        string rawFile = SystemInfo.deviceUniqueIdentifier + type;
        StringBuilder Sb = new StringBuilder();

        using (MD5 md5 = MD5.Create())
        {
            // The UTF-8 bytes of the concatenation are hashed, so the same device identifier and
            // type give the same name on every call.
            byte[] result = md5.ComputeHash(Encoding.UTF8.GetBytes(rawFile));

            for (int i = 0; i < result.Length; i++)
            {
                Sb.Append(result[i].ToString("x2"));
            }
        }

        return "/" + Sb.ToString() + ".save";
    }
}
