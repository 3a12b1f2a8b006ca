/*
 * Holds one platform server reply about a user: the account, the game record, the game buckets
 * deserialised into GameData, and the server version. ProcessStringResponse and
 * ProcessBytesResponse fill it by populating this object from the reply's JSON, add error code 40
 * when parsing fails, and then pass a result to the delegate given at construction. For string
 * replies, a copy set through SetLocalCacheVersion is passed instead when it holds the same game
 * record with an equal or higher save sequence.
 */
using System;
using System.Text;
using CI.HttpClient;
using Newtonsoft.Json;


namespace UPlatform
{
    public class UserData<GameData, TPublicData> : ReturnedData where GameData : new()
    {
        public uint        time;
        public GameData   userGameBuckets;
        /// <summary>
        /// Rebuilt from userGameBuckets after each successful parse; HandleGetUserDataResult loads
        /// the world from this string.
        /// </summary>
        public string      userGameBucketsJson;
        public User        user;
        public UserGame<TPublicData> userGame;
        public int            serverVersion;
        public ProcessUserDelegate<UserData<GameData, TPublicData>> userDelegate;
        private bool       _hasSerializationError;

        //Filled in when we discover that our save is newer than the server.
        private UserData<GameData, TPublicData> _localCacheVersion;

        public GameData userGameBucket { get => userGameBuckets; set => userGameBuckets = value; }

        /// <summary>
        /// The nested objects are created up front, so a failed or partial reply still leaves them
        /// non-null unless the JSON itself sets them to null.
        /// </summary>
        public UserData(ProcessUserDelegate<UserData<GameData,TPublicData>> ud)
        {
            userDelegate  = ud;
            this.user     = new User();
            this.userGame = new UserGame<TPublicData>();
            this.userGameBuckets = new GameData();
            cacheFileName        = Constants.CacheFileNames["USER_DATA"];
        }

        public void SetLocalCacheVersion(UserData<GameData, TPublicData> v)
        {
            _localCacheVersion = v;
        }

        internal void ProcessStringResponse(HttpResponseMessage<string> responseMessage)
        {
            StatusCode = responseMessage.StatusCode;
            IsSuccessStatusCode = responseMessage.IsSuccessStatusCode;

            // A failed status skips parsing and adds no error here; HandleSaveUserResult uses
            // IsSuccessStatusCode to tell such a reply apart from a parse failure.
            if (IsSuccessStatusCode)
            {
                String responseJSONString = responseMessage.Data;
                try
                {
                    JsonConvert.PopulateObject(responseJSONString, this);
                    // Runs only after the reply has parsed, so a reply that fails to parse never
                    // reaches the cache file.
                    new ReturnedDataSerialiser(true).Serialise(responseJSONString, cacheFileName);
                    userGameBucketsJson = JsonConvert.SerializeObject(userGameBuckets);
                }
                catch (JsonReaderException)
                {
                    errors.Add(40);
                }
                catch (JsonSerializationException)
                {
                    errors.Add(40);
                }
            }

            if (_localCacheVersion != null)
            {
                // If the cached copy has no userGame, the server data is passed on.
                if (_localCacheVersion.userGame != null)
                {
                    //The save file the user has is greater than or equal to the one we just got from the server, so we just let the user
                    //play the game as if nothing is wrong
                    if (userGame.id == _localCacheVersion.userGame.id && userGame.save_seq <= _localCacheVersion.userGame.save_seq)
                    {
                        _localCacheVersion.errors = errors;
                        userDelegate(_localCacheVersion);
                    }
                    else
                    {
                        userDelegate(this);
                    }
                }
                else
                {
                    userDelegate(this);
                }
            }
            else
            {
                userDelegate(this);
            }
            
        }

        internal void ProcessBytesResponse(HttpResponseMessage<byte[]> responseMessage)
        {
            StatusCode = responseMessage.StatusCode;
            IsSuccessStatusCode = responseMessage.IsSuccessStatusCode;
            // A null body counts as a parse failure even with a success status. This path never
            // writes the cache file and never compares against the local copy.
            _hasSerializationError = responseMessage.Data == null;
            if (IsSuccessStatusCode && !_hasSerializationError)
            {
                try
                {
                    JsonConvert.PopulateObject(Encoding.UTF8.GetString(responseMessage.Data), this);
                    userGameBucketsJson = JsonConvert.SerializeObject(userGameBuckets);
                }
                catch (JsonReaderException)
                {
                    errors.Add(40);
                }
                catch (JsonSerializationException)
                {
                    errors.Add(40);
                }
            }
            else if (_hasSerializationError)
            {
                errors.Add(40);
            }

            userDelegate(this);
        }
    }
}
