/*
 * Wraps a game backend's HTTP API for login, user load and save, purchases, hard-currency
 * transactions, mailbox, settings, newsletter and error logging, and keeps JSON caches under
 * Application.persistentDataPath so that many calls can still answer without a server. Most public
 * calls first ask UseOnlineMode, which compares the online flag with network reachability and may
 * switch state through GoOffline or GoOnline. An online call builds a RequestHandler, adds headers
 * and passes a response object's callback to it. An offline call reads a cache file or appends to
 * a queue file, then usually invokes the caller's delegate at once. GoOnline replays the queued
 * items and deletes their files, and Login must run before any call that uses SetCredentials,
 * because only Login sets the device id.
 */
using System.Collections.Generic;
using System;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using CI.HttpClient;
using System.IO;

namespace UPlatform
{
    /// <summary>
    /// GameData must have a parameterless constructor because of the new() constraint. It is the
    /// typed form of the user's bucket data, which is serialised to JSON before saving; TPublicData
    /// is only passed through to UserGame and the recovered-user types.
    /// </summary>
    public class PlatformServer<GameData, TPublicData> : IPlatformServer where GameData : new()
    {
        /// <summary>
        /// Null means there is no login token. While it is null, UseOnlineMode and IsOnline return
        /// plain network reachability and never change the online flag, GoOnline does nothing, and
        /// SetCredentials throws.
        /// </summary>
        public string AccessToken;
        /// <summary>
        /// GoOffline and GoOnline notify these in the order they were added. Subscribe does not
        /// reject duplicates, and Unsubscribe removes only the first matching entry.
        /// </summary>
        private List<IOfflineSubscribable> _subcribers;

        #region "Constructors"
        public PlatformServer(string url)
        {
            urlBase = url;
            AccessToken = null;
            _subcribers = new List<IOfflineSubscribable>();

            _isOnline = true;
            _loadLocalGameFirst = false;
            _onlineLock = new object();
            // MinValue marks that no offline time is recorded, which LongEnough treats as having
            // waited long enough, so a reconnect is allowed on the first check.
            _wentOffline = DateTime.MinValue;

            // The OFFLINE marker is written by GoOffline and deleted by GoOnline, so when it
            // survives from an earlier run the instance starts offline and the next GetUser reads
            // the cached user before the server.
            if (IsFilePresent("OFFLINE")) {
                _loadLocalGameFirst = true;
                _isOnline = false;
            }
        }

        public void Subscribe(IOfflineSubscribable subscribable)
        {
            _subcribers.Add(subscribable);
        }

        public void Unsubscribe(IOfflineSubscribable subscribable)
        {
            _subcribers.Remove(subscribable);
        }
        #endregion

        private string urlBase;
        /// <summary>
        /// This is set only by Login, and it is set even when offline. SetCredentials throws while
        /// it is still null.
        /// </summary>
        private string deviceId;
        private bool _isOnline;
        /// <summary>
        /// This is set only by the constructor and cleared by GetUserOffline, so it affects at most
        /// the first GetUser calls after startup.
        /// </summary>
        private bool _loadLocalGameFirst;
        /// <summary>
        /// This lock serialises GoOffline and GoOnline, so one transition and its subscriber calls
        /// and queue replays finish before another begins.
        /// </summary>
        private readonly object _onlineLock;
        /// <summary>
        /// This holds the UTC time of the most recent GoOffline. GoOnline resets it to MinValue.
        /// </summary>
        private DateTime _wentOffline;

        public void SetUrlBase(string url)
        {
            // The base is joined to each endpoint path by plain string concatenation. Only
            // requests built after this call use the new value.
            urlBase = url;
        }

        public void Login(string deviceId, string userId, string storeUserId, int socialType, string access_token, 
            ProcessLoginDelegate loginDelegate)
        {
            // The device id is stored before the mode check so that later credentialed calls work
            // even if this login ran offline.
            this.deviceId = deviceId;
            if(UseOnlineMode()) {
                // The anonymous object's property names become the JSON keys, so userId is sent as
                // fbUpdate and storeUserId as physical_device_id.
                var jsonToPost = JsonConvert.SerializeObject(new
                {
                    fbUpdate = userId,
                    physical_device_id = storeUserId,
                    socialType = socialType,
                    access_token = access_token
                });

                // SetCredentials is not used here, so this request works while AccessToken is
                // still null; only the device-id header is added.
                var handler = new RequestHandler(urlBase + Constants.UrlEndpoints["LOGIN"]);
                handler.SetHeader("device-id", deviceId);
                LoginData data = new LoginData(loginDelegate);
                handler.PostJson(jsonToPost, data.ProcessResponse);
            } else {
                OfflineLogin(loginDelegate);
            }
        }

        /// <summary>
        /// Replays the cached login result: fields from the LOGIN_DATA cache are copied onto a
        /// fresh LoginData, success is forced true and code 41 is added. Without the cache it still
        /// reports success, with code 42 and no data, so callers must look at errors and not only
        /// at IsSuccessStatusCode.
        /// </summary>
        private void OfflineLogin(ProcessLoginDelegate loginDelegate)
        {
            if (IsFilePresent("LOGIN_DATA")) {
                LoginData data = new LoginData(loginDelegate);
                ReturnedDataSerialiser serialiser = new ReturnedDataSerialiser(true);
                JsonConvert.PopulateObject(serialiser.Deserialise(Constants.CacheFileNames["LOGIN_DATA"]), data);

                data.IsSuccessStatusCode = true;
                data.errors.Add(41);
                loginDelegate(data);
            } else {
                LoginData data = new LoginData(loginDelegate);
                data.IsSuccessStatusCode = true;
                data.errors.Add(42);
                data.loginDelegate(data);
            }
        }

        #region "Get User"

        public void GetUser(ProcessUserDelegate<UserData<GameData, TPublicData>> userDelegate)
        {
            // Even when online mode holds, the local-first flag sends the first GetUser after an
            // offline startup to the cache.
            if (UseOnlineMode() && !_loadLocalGameFirst)
            {
                var handler = new RequestHandler(urlBase + Constants.UrlEndpoints["GETUSER"]);
                SetCredentials(handler);
                UserData<GameData, TPublicData> data = new UserData<GameData, TPublicData>(userDelegate);
                // The cached user, or null when no USER_DATA file exists, is attached to the
                // response object before the GET is sent.
                data.SetLocalCacheVersion(GetLocalUserData()); 
                handler.PerformGet(data.ProcessStringResponse);
            }
            else
            {
                GetUserOffline(userDelegate);
            }
        }

        private void GetUserOffline(ProcessUserDelegate<UserData<GameData, TPublicData>> userDelegate)
        {
            if (IsFilePresent("USER_DATA"))
            {
                UserData<GameData, TPublicData> data = GetLocalUserData();

                data.errors.Add(41);
                data.IsSuccessStatusCode = true;
                // Clearing the flag here means only the first GetUser after startup prefers the
                // cache; later calls go to the server whenever online mode holds.
                _loadLocalGameFirst = false;
                userDelegate(data);
            }
            else
            {
                // When the constructor asked for the local game first but there is no cache, the
                // server is tried once. The flag is cleared first so the call cannot loop.
                // Execution then stops, so the delegate receives only that call's result.
                if (_loadLocalGameFirst)
                {
                    _loadLocalGameFirst = false;
                    GetUser(userDelegate);
                    return;
                }
                // With no cache and no retry left, the caller gets an empty UserData marked
                // successful with code 42.
                UserData<GameData, TPublicData> data = new UserData<GameData, TPublicData>(userDelegate);
                data.errors.Add(42);
                data.IsSuccessStatusCode = true;
                data.userDelegate(data);
            }
        }

        /// <summary>
        /// Returns null when there is no USER_DATA file. The object is built with a null delegate
        /// because it is only used as a data holder.
        /// </summary>
        private UserData<GameData, TPublicData> GetLocalUserData()
        {
            var data = new UserData<GameData, TPublicData>(null);
            if (IsFilePresent("USER_DATA"))
            {
                
                ReturnedDataSerialiser serialiser = new ReturnedDataSerialiser(true);
                JsonConvert.PopulateObject(serialiser.Deserialise(Constants.CacheFileNames["USER_DATA"]), data);
                // The buckets parsed from the cache are serialised again, so userGameBucketsJson
                // matches the typed buckets. PrepSaveData uses this same field when merging.
                data.userGameBucketsJson = JsonConvert.SerializeObject(data.userGameBuckets);
                data.IsSuccessStatusCode = true;
                return data;
            }
            return null;
        }
#endregion

#region "Save User"
        public void SaveUser(User user, UserGame<TPublicData> userGame, GameData userGameBuckets, 
            bool returnUser, ProcessUserDelegate<UserData<GameData, TPublicData>> userDelegate)
        {
            // Null buckets stay null here, which later tells PrepSaveData to keep the cached
            // buckets.
            string userGameBucketsJson = null;
            if(userGameBuckets != null){
                userGameBucketsJson = JsonConvert.SerializeObject(userGameBuckets);
            }
            SaveUser(user, userGame, userGameBucketsJson, returnUser, userDelegate);
        }

        public void SaveUser(User user, UserGame<TPublicData> userGame, string userGameBucketsJson,
            bool returnUser, ProcessUserDelegate<UserData<GameData, TPublicData>> userDelegate)
        {
            SaveUser(user, userGame, userGameBucketsJson, userDelegate);
        }

        /// <summary>
        /// Validates userGame before anything else: null throws ArgumentNullException and an id of
        /// 0 throws PlayerIDInvalidException. When offline with null or empty bucket JSON, nothing
        /// is written and userDelegate is not invoked.
        /// </summary>
        public void SaveUser(User user, UserGame<TPublicData> userGame, string userGameBucketsJson,
            ProcessUserDelegate<UserData<GameData, TPublicData>> userDelegate)
        {
            CheckForNull(userGame, "userGame");
            if(userGame.id == 0) {
                throw new PlayerIDInvalidException("userGame id is 0");
            }

            // The sequence is read from userGame, and each save path writes its updated value back
            // onto that same object.
            uint saveSequence = userGame.save_seq;

            if (UseOnlineMode()) {
                SaveUserToServer(saveSequence, user, userGame, userGameBucketsJson, userDelegate);
            } else {
                if (!string.IsNullOrEmpty(userGameBucketsJson)) {
                    SaveUserLocally(saveSequence, user, userGame, userGameBucketsJson, userDelegate);
                }
            }
        }

        /// <summary>
        /// Starts from the cached USER_DATA record and overlays only the non-null arguments, so a
        /// partial save keeps the cached user, userGame or buckets that were not supplied.
        /// </summary>
        private UserData<GameData, TPublicData> PrepSaveData(User user, UserGame<TPublicData> userGame, 
            string userGameBucketsJson)
        {
            var data = new UserData<GameData, TPublicData>(u => { });
            ReturnedDataSerialiser serialiser = new ReturnedDataSerialiser(true);
            JsonConvert.PopulateObject(serialiser.Deserialise(Constants.CacheFileNames["USER_DATA"]), data);

            if (user != null) {
                data.user = user;
            }

            if (userGame != null) {
                data.userGame = userGame;
            }

            if (userGameBucketsJson != null) {
                data.userGameBucketsJson = userGameBucketsJson;
            }else{
                // When no bucket JSON is given, the cached buckets are serialised again so the
                // merged record still contains them.
                data.userGameBucketsJson = JsonConvert.SerializeObject(data.userGameBuckets);
            }
            return data;
        }

        private void SaveUserToServer(uint saveSequence, User user, UserGame<TPublicData> userGame, string userGameBucketsJson,
            ProcessUserDelegate<UserData<GameData, TPublicData>> userDelegate)
        {
            // Each server save raises the sequence by one, and the caller's userGame sees it. For
            // example, save_seq 7 becomes 8 and is sent as the save-seq header 8.
            saveSequence++;
            userGame.save_seq = saveSequence;

            // The cache is written before the request and regardless of its outcome, but only when
            // bucket JSON is present; the cached form is the merged record, not the posted body.
            if (!string.IsNullOrEmpty(userGameBucketsJson)) {
                ReturnedDataSerialiser serialiser = new ReturnedDataSerialiser(true);
                string json = WriteUserJson(user, userGame, userGameBucketsJson, true);
                serialiser.Serialise(json, Constants.CacheFileNames["USER_DATA"]);
            }

            var handler = new RequestHandler(urlBase + Constants.UrlEndpoints["SAVEUSER"]);
            SetCredentials(handler);
            // The headers mark the body as a whole save rather than a diff.
            handler.SetHeader("is-diff", "n");
            handler.SetHeader("save-seq", saveSequence.ToString());
            handler.SetHeader("new-save", "y");

            UserData<GameData, TPublicData> data = new UserData<GameData, TPublicData>(userDelegate);
            // The posted body holds only the supplied parts plus return_user, without the
            // serverVersion, errors and time fields that the cached form has.
            string jsonToPost = WriteUserJson(user, userGame, userGameBucketsJson, false);
            handler.PostJson(jsonToPost, data.ProcessBytesResponse);
        }

        /// <summary>
        /// Saves offline by merging into the USER_DATA cache and answering at once with code 41
        /// from the written JSON. The sequence rises only on the first offline save: with save_seq
        /// 7, the first save writes 8 and creates PRIOR_SAVE, and later saves keep the value passed
        /// in. GoOnline deletes PRIOR_SAVE, so the next offline period increments again.
        /// </summary>
        private void SaveUserLocally(uint saveSequence, User user, UserGame<TPublicData> userGame, string userGameBucketsJson,
            ProcessUserDelegate<UserData<GameData, TPublicData>> userDelegate)
        {
            if (!IsFilePresent("PRIOR_SAVE")) {
                saveSequence++;
                ReturnedDataSerialiser serialiser = new ReturnedDataSerialiser(true);
                serialiser.Serialise(saveSequence.ToString(), Constants.CacheFileNames["PRIOR_SAVE"]);
            }
            userGame.save_seq = saveSequence;

            string json = WriteUserJson(user, userGame, userGameBucketsJson, true);

            ReturnedDataSerialiser s = new ReturnedDataSerialiser(true);
            s.Serialise(json, Constants.CacheFileNames["USER_DATA"]);

            UserData<GameData, TPublicData> data = new UserData<GameData, TPublicData>(userDelegate);
            // The callback data is parsed from the exact JSON written to the cache, so the caller
            // sees the merged record.
            JsonConvert.PopulateObject(json, data);
            data.IsSuccessStatusCode = true;
            data.errors.Add(41);

            userDelegate(data);
        }

        /// <summary>
        /// Builds a JSON object by hand and adds a comma only between members actually written.
        /// Bucket JSON is inserted raw, so it must already be valid JSON. For example, with
        /// cachedJson false, a null user, a userGame and bucket JSON "{}", the result is
        /// {"userGame":{...},"userGameBucket":{},"return_user": true}.
        /// </summary>
        private string WriteUserJson(User user, UserGame<TPublicData> userGame, string userGameBucketsJson, bool cachedJson)
        {
            var jsonStringBuilder = new StringBuilder("{");
            // The time is whole seconds since the Unix epoch in UTC, truncated to int.
            var now = (int)DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds;

            bool wroteData = false;
            if (cachedJson) {
                // In cached mode, the arguments are replaced by the merged record, so fields taken
                // from the cache are written even when the caller passed null.
                var prepedUser = PrepSaveData(user, userGame, userGameBucketsJson);
                user = prepedUser.user;
                userGame = prepedUser.userGame;
                userGameBucketsJson = prepedUser.userGameBucketsJson;

                jsonStringBuilder.Append("\"serverVersion\":0,");
                jsonStringBuilder.Append("\"errors\":[],");
                jsonStringBuilder.Append("\"time\":" + now);
                wroteData = true;
            }

            if (user != null) {
                if(wroteData) {
                    jsonStringBuilder.Append(",");
                }
                wroteData = true;
                jsonStringBuilder.AppendFormat("\"user\":{0}", JsonConvert.SerializeObject(user));
            }

            if(userGame != null) {
                if (wroteData) {
                    jsonStringBuilder.Append(",");
                }
                wroteData = true;
                jsonStringBuilder.AppendFormat("\"userGame\":{0}", JsonConvert.SerializeObject(userGame));
            }

            if(!string.IsNullOrEmpty(userGameBucketsJson)) {
                if (wroteData) {
                    jsonStringBuilder.Append(",");
                }
                wroteData = true;
                jsonStringBuilder.AppendFormat("\"userGameBucket\":{0}", userGameBucketsJson);
            }

            if(!cachedJson) {
                if (wroteData) {
                    jsonStringBuilder.Append(",");
                }
                wroteData = true;
                jsonStringBuilder.Append("\"return_user\": true");
            }

            jsonStringBuilder.Append("}");
            return jsonStringBuilder.ToString();
        }
#endregion


#region "IAP"
        public void ConfirmIAP(IAPConfirmationData purchaseData, ConfirmIAPDelegate iapDelegate)
        {
            // When offline, the purchase is neither sent nor queued; the delegate gets success
            // with code 43.
            IAPData data = new IAPData(iapDelegate);
            if (UseOnlineMode())
            {
                var handler = new RequestHandler(urlBase + Constants.UrlEndpoints["CONFIRM_IAP"]);
                SetCredentials(handler);
                string json = JsonConvert.SerializeObject(purchaseData);
                handler.PostJson(json, data.ProcessResponse);
            }
            else
            {
                data.errors.Add(43);
                data.IsSuccessStatusCode = true;
                iapDelegate(data);
            }
        }

        /// <summary>
        /// Marks which store platform the device runs on and posts the closing request only in
        /// online mode. When offline the request is neither sent nor queued.
        /// </summary>
        public void CloseIAPTransaction(string transactionId)
        {
            IAPClosingData data = new IAPClosingData
            {
                transactionId = transactionId
            };
            // IsAmazon is checked first because it can be true only on Android, where IsAndroid is
            // also true. This order gives at most one true flag.
            if (IsAmazon()) {
                data.amazon = true;
                data.android = false;
            } else if (IsAndroid()){
                data.amazon = false;
                data.android = true;
            }else{
                data.amazon = false;
                data.android = false;
            }

            if (UseOnlineMode()) {
                PostCloseIAPTransaction(data);
            }
        }

        public void PostCloseIAPTransaction(IAPClosingData data)
        {
            var handler = new RequestHandler(urlBase + Constants.UrlEndpoints["CLOSE_IAP"]);
            SetCredentials(handler);
                
            string json = JsonConvert.SerializeObject(data);
            // The response is ignored, so a failed close is never reported.
            handler.PostJson(json, r => { });
        }

        #endregion

#region "Settings"
        public void GetSettings(ProcessJsonDelegate settingsDelegate)
        {
            if(UseOnlineMode()) {
                // This request has no credentials, so settings can be fetched before login.
                var handler = new RequestHandler(urlBase + Constants.UrlEndpoints["SETTINGS"]);
                JsonData data = new JsonData(settingsDelegate);
                handler.PerformGet(data.ProcessResponse);
            } else {
                GetSettingsOffline(settingsDelegate);
            }
        }

        /// <summary>
        /// Answers from the SETTINGS cache with code 41, or with empty data and code 42 when no
        /// cache exists; success is true either way.
        /// </summary>
        private void GetSettingsOffline(ProcessJsonDelegate settingsDelegate)
        {
            if (IsFilePresent("SETTINGS"))
            {
                JsonData data = new JsonData(settingsDelegate);
                ReturnedDataSerialiser serialiser = new ReturnedDataSerialiser(true);
                string jsonStr = serialiser.Deserialise(Constants.CacheFileNames["SETTINGS"]);
                data.jsonString = jsonStr;
                
                data.errors.Add(41);
                data.IsSuccessStatusCode = true;
                settingsDelegate(data);
            }
            else
            {
                JsonData data = new JsonData(settingsDelegate);
                data.errors.Add(42);
                data.IsSuccessStatusCode = true;
                settingsDelegate(data);
            }
        }
#endregion

#region "Session"
        public void GetSession(SessionDelegate sessionDelegate)
        {
            if(UseOnlineMode()) {
                var handler = new RequestHandler(urlBase + Constants.UrlEndpoints["SESSION"]);
                SetCredentials(handler);
                SessionData data = new SessionData(sessionDelegate);
                handler.PerformGet(data.ProcessResponse);
            } else {
                GetSessionOffline(sessionDelegate);
            }
        }

        /// <summary>
        /// Sessions are never cached, so offline always yields success with code 43 and no session
        /// data.
        /// </summary>
        private void GetSessionOffline(SessionDelegate sessionDelegate)
        {
            SessionData data = new SessionData(sessionDelegate);
            data.errors.Add(43);
            data.IsSuccessStatusCode = true;
            data.sessionDelegate(data);
        }
#endregion

#region "Online/Offline"
        public void CheckConnectionStatus()
        {
            // This is a GET on the bare base URL without credentials, used only as a reachability
            // probe for the server.
            var handler = new RequestHandler(urlBase);
            handler.PerformGet(CheckConnectionStatusHandler);
        }

        /// <summary>
        /// A failed response goes offline at once. A successful one comes back online only after
        /// LongEnough passes, and GoOnline does nothing while AccessToken is null or empty.
        /// </summary>
        private void CheckConnectionStatusHandler(HttpResponseMessage<string> response)
        {
            if(response.IsSuccessStatusCode) {
                if (LongEnough() && !_isOnline) {
                    GoOnline();
                }
            } else {
                if (_isOnline) {
                    GoOffline();
                }
            }
        }
#endregion


#region "Error Logging"
        public void LogError(ErrorLog log)
        {
            if (UseOnlineMode()) {
                PostErrorLog(log);
            } else {
                // Offline logs are appended to the ERROR_LOG queue and posted again by GoOnline.
                Queue(log, "ERROR_LOG");
            }
        }

        private void PostErrorLog(ErrorLog log) {
            var handler = new RequestHandler(urlBase + Constants.UrlEndpoints["LOG"]);
            SetCredentials(handler);
            string jsonToPost = JsonConvert.SerializeObject(log);
            handler.PostJson(jsonToPost, r => { });
        }
#endregion


#region "Transactions"
        public void SpendHC(string item, int cost, int quantity, int last_transaction, HCTransactionDelegate transactionDelegate)
        {
            // The cost is stored negated, so a cost of 50 is sent as -50.
            var spendHC = new SpendHC
            {
                item = item,
                quantity = quantity,
                last_transaction = last_transaction,
                cost = -cost
            };

            var json = JsonConvert.SerializeObject(spendHC);
            if(UseOnlineMode()) {
                PostSpendHC(spendHC, transactionDelegate);
            } else {
                // The original cost is passed, and the other overload negates it, so the
                // queued entry has the same cost as the online post. last_transaction is
                // dropped when queued.
                SpendHC(item, cost, quantity, transactionDelegate);
            }
        }

        public void SpendHC(string item, int cost, int quantity, HCTransactionDelegate transactionDelegate)
        {
            var spendHC = new SpendHC
            {
                item = item,
                quantity = quantity,
                cost = -cost
            };

            if (UseOnlineMode())
            {
                PostSpendHC(spendHC, transactionDelegate);
            }
            else
            {
                // The spend is queued and reported as successful with code 41 before the server
                // has seen it. The queue is posted when GoOnline runs.
                Queue(spendHC, "SPEND_HC");

                HCTransactionData data = new HCTransactionData(transactionDelegate);
                data.errors.Add(41);
                data.IsSuccessStatusCode = true;
                transactionDelegate(data);
            }
        }

        private void PostSpendHC(SpendHC data, HCTransactionDelegate transactionDelegate)
        {
            String json = JsonConvert.SerializeObject(data);
            var handler = new RequestHandler(urlBase + Constants.UrlEndpoints["SPEND_HC"]);
            SetCredentials(handler);
            HCTransactionData transactionData = new HCTransactionData(transactionDelegate);
            handler.PostJson(json, transactionData.ProcessResponse);
        }


        public void AddHC(string source, int amount, int last_transaction, HCTransactionDelegate transactionDelegate)
        {
            var addHC = new AddHC
            {
                amount = amount,
                last_transaction = last_transaction,
                source = source
            };

            if (UseOnlineMode()) {
                PostAddHCJson(addHC, Constants.UrlEndpoints["ADD_HC"], transactionDelegate);
            } else {
                // Offline, this falls through to the overload without last_transaction, so the
                // queued entry does not carry it.
                AddHC(source, amount, transactionDelegate);
            }
        }
        public void AddHC(string source, int amount, HCTransactionDelegate transactionDelegate)
        {
            var addHC = new AddHC
            {
                amount = amount,
                source = source
            };

            if (UseOnlineMode())
            {
                PostAddHCJson(addHC, Constants.UrlEndpoints["ADD_HC"], transactionDelegate);
            }
            else
            {
                // The grant is queued and reported as successful with code 41 right away.
                Queue(addHC, "ADD_HC");
                HCTransactionData data = new HCTransactionData(transactionDelegate);
                data.errors.Add(41);
                data.IsSuccessStatusCode = true;
                transactionDelegate(data);
            }
        }

        private void PostAddHCJson(AddHC data, string urlEndpoint, HCTransactionDelegate transactionDelegate)
        {
            HCTransactionData transactionData = new HCTransactionData(transactionDelegate);
            string json = JsonConvert.SerializeObject(data);
            var handler = new RequestHandler(urlBase + urlEndpoint);
            SetCredentials(handler);
            handler.PostJson(json, transactionData.ProcessResponse);
        }

        /// <summary>
        /// The starting balance travels as an AddHC amount to the INIT_HC endpoint. This is the
        /// only offline path here that checks for a null delegate before calling it.
        /// </summary>
        public void InitialiseHCBalance(string source, int start_balance, HCTransactionDelegate transactionDelegate)
        {
            AddHC addHC = new AddHC
            {
                amount = start_balance,
                source = source
            };

            if(UseOnlineMode()) {
                PostAddHCJson(addHC, Constants.UrlEndpoints["INIT_HC"], transactionDelegate);
            } else {
                Queue(addHC, "INIT_HC");
                var data = new HCTransactionData(transactionDelegate);
                data.IsSuccessStatusCode = true;
                data.errors.Add(41);
                if (transactionDelegate != null) {
                    transactionDelegate(data);
                }
            }
        }
#endregion

#region "Mailbox"
        /// <summary>
        /// When offline, the mailbox is reported as an empty list, with success true and no error
        /// code.
        /// </summary>
        public void CheckMailbox(ProcessMailboxDelegate mailboxDelegate)
        {
            if (UseOnlineMode()) {
                var handler = new RequestHandler(urlBase + Constants.UrlEndpoints["CHECK_MAILBOX"]);
                SetCredentials(handler);
                var data = new MailboxData(mailboxDelegate);
                handler.PerformGet(data.ProcessResponse);
            } else {
                CheckMailboxOffline(mailboxDelegate);
            }
        }

        private void CheckMailboxOffline(ProcessMailboxDelegate mailboxDelegate)
        {
            MailboxData data = new MailboxData(mailboxDelegate);
            data.mailItems = new List<MailItem>();
            data.IsSuccessStatusCode = true;
            mailboxDelegate(data);
        }

        public void MarkAsRead(int id, EmptyDataDelegate mailReadDelegate)
        {
            // When offline, the id is only queued for GoOnline, and mailReadDelegate is not
            // invoked.
            if(!UseOnlineMode()) {
                Queue(new MarkAsRead { id = id }, "MARK_READ");
            } else {
                PostMarkAsRead(id, mailReadDelegate);
            }
        }

        /// <summary>
        /// Sends a read receipt through the save-user endpoint as a platform task with save-seq 0.
        /// For example, id 12 gives { "platformTasks": { "mailItemRead": [{ "mail_item_id": 12
        /// }]}}.
        /// </summary>
        private void PostMarkAsRead(int id, EmptyDataDelegate mailReadDelegate)
        {
            EmptyData data = new EmptyData(mailReadDelegate);

            var jsonStringBuilder = new StringBuilder("{ \"platformTasks\": { \"mailItemRead\": [{");
            jsonStringBuilder.AppendFormat(" \"mail_item_id\": {0} ", id.ToString());
            jsonStringBuilder.Append("}]}}");

            var handler = new RequestHandler(urlBase + Constants.UrlEndpoints["SAVEUSER"]);
            SetCredentials(handler);
            handler.SetHeader("is-diff", "n");
            handler.SetHeader("save-seq", "0");

            handler.PostJson(jsonStringBuilder.ToString(), data.ProcessResponse);
        }
#endregion

#region "Newsletter"
        public void SubcribeToNewsletter(string email, string lang, SubscriptionDelegate subDelegate)
        {
            if (UseOnlineMode()){
                // The anonymous object is sent as {"email":...,"lang":...}. When offline, the
                // subscription is neither sent nor queued.
                string jsonToPost = JsonConvert.SerializeObject(new
                {
                    email,
                    lang
                });

                var handler = new RequestHandler(urlBase + Constants.UrlEndpoints["SUBSCRIBE"]);
                SetCredentials(handler);
                SubscriptionData data = new SubscriptionData(subDelegate);
                handler.PostJson(jsonToPost, data.ProcessResponse);
            } else{
                SubscribeOffline(subDelegate);
            }
        }

        private void SubscribeOffline(SubscriptionDelegate subDelegate)
        {
            SubscriptionData data = new SubscriptionData(subDelegate);
            data.errors.Add(43);
            data.IsSuccessStatusCode = true;
            subDelegate(data);
        }
#endregion

#region Recover User
        /// <summary>
        /// Uses the device id passed in rather than the one stored by Login. It sets no
        /// Authorization header, so it works without AccessToken.
        /// </summary>
        public void RecoverUser(string _deviceId, ProcessRecoveredUsersDelegte<TPublicData> recoveredUsersDelegte)
        {
            if(UseOnlineMode()) {
                var handler = new RequestHandler(urlBase + Constants.UrlEndpoints["RECOVER_USER"]);
                handler.SetHeader("device-id", _deviceId);
                var data = new RecoveredUserData<TPublicData>(recoveredUsersDelegte);
                handler.PerformGet(data.ProcessResponse);

            } else {
                RecoverUsersOffline(recoveredUsersDelegte);
            }
        }

        private void RecoverUsersOffline(ProcessRecoveredUsersDelegte<TPublicData> recoveredUsersDelegte)
        {
            RecoveredUserData<TPublicData> data = new RecoveredUserData<TPublicData>(recoveredUsersDelegte);
            data.errors.Add(43);
            data.IsSuccessStatusCode = true;
            data.recoveredUsersDelegte(data);
        }
#endregion

#region "Add Account"
        /// <summary>
        /// When offline, the account is not queued; the delegate gets success with code 43.
        /// </summary>
        public void AddAccount(UserAccountStruct userAccount, EmptyDataDelegate addAccountDelegate)
        {
            if(UseOnlineMode()) {
                var jsonToPost = JsonConvert.SerializeObject(userAccount);
                var handler = new RequestHandler(urlBase + Constants.UrlEndpoints["ADD_ACCOUNT"]);
                SetCredentials(handler);
                EmptyData data = new EmptyData(addAccountDelegate);
                handler.PostJson(jsonToPost, data.ProcessResponse);
            } else {
                AddAccountOffline(addAccountDelegate);
            }
        }

        private void AddAccountOffline(EmptyDataDelegate addAccountDelegate)
        {
            EmptyData data = new EmptyData(addAccountDelegate);
            data.errors.Add(43);
            data.IsSuccessStatusCode = true;
            data.emptyDataDelegate(data);
        }
#endregion

#region "Public Methods"
        public bool IsAndroid()
        {
            return (Application.platform == RuntimePlatform.Android);
        }

        /// <summary>
        /// Reads android.os.Build.MANUFACTURER through the Java bridge on every call and compares
        /// it with the literal exactly, so case matters. Off Android it returns false without
        /// touching Java.
        /// </summary>
        public bool IsAmazon()
        {
            if (IsAndroid()) {
                var clazz = new AndroidJavaClass("android.os.Build");
                return clazz.GetStatic<string>("MANUFACTURER") == "Amazon";
            }
            return false;
        }

        //Returns whether the server thinks it is online
        //Note: this will never indicate its offline when it first goes offline - it will believe itself
        //to be online until the next API call
        public bool IsOnline()
        {
            if (AccessToken == null) {
                return IsDeviceConnectedToANetwork();
            } else {
                return _isOnline;
            }
            
        }

        public bool IsDeviceConnectedToANetwork()
        {
            // This reflects only whether the device reports some network. It does not show that
            // the server answers, which is what CheckConnectionStatus probes.
            return (Application.internetReachability != NetworkReachability.NotReachable);
        }

        /// <summary>
        /// Writes the OFFLINE marker so that a restart begins offline, notifies subscribers, and
        /// records the time that LongEnough measures from. All of this runs under the lock.
        /// </summary>
        public void GoOffline()
        {
            lock (_onlineLock) {
                var serialiser = new ReturnedDataSerialiser();
                serialiser.Serialise("offline", Constants.CacheFileNames["OFFLINE"]);
                _isOnline = false;
                foreach (var item in _subcribers) {
                    item.GoOffline();
                }
                _wentOffline = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Does nothing without a token. Subscribers are notified first, then the markers are
        /// removed, then each queue is replayed and its file deleted, and only then is the flag
        /// set. The replay posts call SetCredentials rather than UseOnlineMode, so they do not
        /// re-enter this method. Each queue file is deleted as soon as its posts are started, not
        /// after their responses.
        /// </summary>
        public void GoOnline()
        {
            if (!string.IsNullOrEmpty(AccessToken)) {
                lock (_onlineLock) {
                    foreach (var item in _subcribers) {
                        item.GoOnline();
                    }
                    DeleteCacheFile("OFFLINE");
                    DeleteCacheFile("PRIOR_SAVE");

                    if (IsFilePresent("SPEND_HC")) {
                        SpendHCOnline();
                        DeleteCacheFile("SPEND_HC");
                    }

                    if (IsFilePresent("INIT_HC")) {
                        AddHCOnline("INIT_HC");
                        DeleteCacheFile("INIT_HC");
                    }

                    if(IsFilePresent("ADD_HC")) {
                        AddHCOnline("ADD_HC");
                        DeleteCacheFile("ADD_HC");
                    }

                    if(IsFilePresent("MARK_READ")) {
                        MarkAsReadOnline();
                        DeleteCacheFile("MARK_READ");
                    }

                    if(IsFilePresent("ERROR_LOG")) {
                        ErrorLogOnline();
                        DeleteCacheFile("ERROR_LOG");
                    }
                    _isOnline = true;
                    _wentOffline = DateTime.MinValue;
                }
            }
        }
#endregion

#region "Private Methods"

        /// <summary>
        /// Both headers are required for every protected call. A missing device id or token throws
        /// InvalidOperationException before any request is sent.
        /// </summary>
        private void SetCredentials(RequestHandler handler)
        {
            if (deviceId == null) {
                throw new System.InvalidOperationException("Attempt to perform API call without device id.");
            }
            if(AccessToken == null) {
                throw new InvalidOperationException("Attempt to perform protected API call without login credentials.");
            }
            handler.SetHeader("device-id", deviceId);
            handler.SetHeader("Authorization", "Bearer " + AccessToken);
            
        }

        /// <summary>
        /// Reads the queue file as a JSON array of SpendHC entries and posts each one with an empty
        /// callback, so the results are not seen.
        /// </summary>
        private void SpendHCOnline()
        {
            ReturnedDataSerialiser serialiser = new ReturnedDataSerialiser(true);
            string json = serialiser.Deserialise(Constants.CacheFileNames["SPEND_HC"]);
            var list = new List<SpendHC>();
            JsonConvert.PopulateObject(json, list);
            list.ForEach(hc => {
                PostSpendHC(hc, data => { });
            });
        }

        /// <summary>
        /// INIT_HC and ADD_HC queues share this path. Every entry is posted to the ADD_HC endpoint
        /// with an empty callback.
        /// </summary>
        private void AddHCOnline(string fileType)
        {
            ReturnedDataSerialiser serialiser = new ReturnedDataSerialiser(true);
            string json = serialiser.Deserialise(Constants.CacheFileNames[fileType]);
            var list = new List<AddHC>();
            JsonConvert.PopulateObject(json, list);
            list.ForEach(hc => {
                PostAddHCJson(hc, Constants.UrlEndpoints["ADD_HC"], data => { });
            });
        }

        /// <summary>
        /// Reads the queued ids and sends one read-receipt request per id.
        /// </summary>
        private void MarkAsReadOnline()
        {
            ReturnedDataSerialiser serialiser = new ReturnedDataSerialiser(true);
            string json = serialiser.Deserialise(Constants.CacheFileNames["MARK_READ"]);
            var list = new List<MarkAsRead>();
            JsonConvert.PopulateObject(json, list);
            list.ForEach(mark => {
                PostMarkAsRead(mark.id, data => { });
            });
        }

        /// <summary>
        /// Reads the queued error logs and posts each one, with its response ignored.
        /// </summary>
        private void ErrorLogOnline()
        {
            ReturnedDataSerialiser serialiser = new ReturnedDataSerialiser(true);
            string json = serialiser.Deserialise(Constants.CacheFileNames["ERROR_LOG"]);
            var list = new List<ErrorLog>();
            JsonConvert.PopulateObject(json, list);
            list.ForEach(PostErrorLog);
        }

        /// <summary>
        /// Keeps each queue as one JSON list in its cache file. The IEnqueable item either appends
        /// itself to the existing text or starts a new list when there is no file.
        /// </summary>
        private void Queue(IEnqueable enqueable, string fileType)
        {
            string fileName = Constants.CacheFileNames[fileType];

            if (IsFilePresent(fileType)) {
                ReturnedDataSerialiser serialiser = new ReturnedDataSerialiser(true);
                var cachedJson = serialiser.Deserialise(fileName);
                var newJson = enqueable.AddToList(cachedJson);
                serialiser.Serialise(newJson, fileName);
            } else {
                ReturnedDataSerialiser serialiser = new ReturnedDataSerialiser(true);
                var newJson = enqueable.CreateNewList();
                serialiser.Serialise(newJson, fileName);
            }
        }

        /// <summary>
        /// Decides whether a call goes to the server and may change state on the way. Without a
        /// token it returns plain reachability and changes nothing. With a token, losing the
        /// network calls GoOffline, and regaining it after LongEnough calls GoOnline, which replays
        /// the queues. For example, 10 seconds after going offline with the network back, it stays
        /// offline and returns false; after more than 30 seconds the same call goes online and
        /// returns true.
        /// </summary>
        private bool UseOnlineMode()
        {
            bool isConnected = IsDeviceConnectedToANetwork();
            bool checkStatus = LongEnough();
            if (AccessToken == null) {
                return isConnected;
            }
            if(_isOnline && !isConnected) {
                GoOffline();
            } else if(!_isOnline && isConnected && checkStatus) {
                GoOnline();
            }
                
            // Both the flag and reachability must hold, so a failed server probe keeps calls
            // offline even while a network exists.
            return _isOnline && isConnected;
        }

        /// <summary>
        /// The logical file type is mapped through Constants.CacheFileNames, and the result is
        /// appended to persistentDataPath by plain concatenation.
        /// </summary>
        private bool IsFilePresent(string FileType)
        {
            return File.Exists(Application.persistentDataPath + Constants.CacheFileNames[FileType]);
        }

        private void DeleteCacheFile(string fileType)
        {
            if (IsFilePresent(fileType)) {
                File.Delete(Application.persistentDataPath + Constants.CacheFileNames[fileType]);
            }
        }

        private void CheckForNull(System.Object o, string paramName)
        {
            if (o == null) {
                throw new ArgumentNullException(paramName);
            }
        }

        /// <summary>
        /// Gives the time that must pass after GoOffline before going back online. The elapsed
        /// seconds are truncated to int and must exceed 30, so 30.9 seconds counts as 30 and
        /// returns false.
        /// </summary>
        private bool LongEnough()
        {
            if (_wentOffline == DateTime.MinValue)
                return true;

            int timeOffline = (int)DateTime.UtcNow.Subtract(_wentOffline).TotalSeconds;
            Debug.Log("Checking... been offline for " + timeOffline + " seconds");
            return timeOffline > 30;
        }
#endregion

    }
}
