/*
 * Carries a raw JSON response. The constructor points the cache at the SETTINGS file name.
 * ProcessResponse stores and caches the body only on a successful status, and calls jsonDelegate
 * either way, leaving jsonString unset on failure.
 */
using System;
using Newtonsoft.Json;
using CI.HttpClient;

namespace UPlatform
{
    [Serializable]
    public class JsonData : ReturnedData
    {
        public string jsonString;
        public ProcessJsonDelegate jsonDelegate;

        public JsonData(ProcessJsonDelegate jd)
        {
            jsonDelegate = jd;
            cacheFileName = Constants.CacheFileNames["SETTINGS"];
        }

        internal void ProcessResponse(HttpResponseMessage<string> responseMessage)
        {
            this.StatusCode = responseMessage.StatusCode;
            this.IsSuccessStatusCode = responseMessage.IsSuccessStatusCode;

            if (this.IsSuccessStatusCode)
            {
                this.jsonString = responseMessage.Data;

                var rds = new ReturnedDataSerialiser(true);
                rds.Serialise(jsonString, this.cacheFileName);
            }

            this.jsonDelegate(this);
        }
    }
}
