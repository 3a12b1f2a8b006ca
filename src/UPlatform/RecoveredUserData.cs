using System.Collections.Generic;
using CI.HttpClient;

namespace UPlatform
{
    /// <summary>
    /// Server reply listing the users registered to a device, each with its game record and
    /// account. users starts empty, so an offline or failed reply still gives a list.
    /// </summary>
    [System.Serializable]
    public class RecoveredUserData<TPublicData> : ReturnedData
    {
        public List<UserData<TPublicData>> users = new List<UserData<TPublicData>>();
        public ProcessRecoveredUsersDelegte<TPublicData> recoveredUsersDelegte;

        public RecoveredUserData(ProcessRecoveredUsersDelegte<TPublicData> rud)
        {
            recoveredUsersDelegte = rud;
        }

        internal void ProcessResponse(HttpResponseMessage<string> responseMessage)
        {
            StatusCode = responseMessage.StatusCode;
            IsSuccessStatusCode = responseMessage.IsSuccessStatusCode;

            if (IsSuccessStatusCode)
            {
                Newtonsoft.Json.JsonConvert.PopulateObject(responseMessage.Data, this);
            }

            recoveredUsersDelegte(this);
        }
    }
}
