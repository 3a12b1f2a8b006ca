/*
 * Serializable account record holding a generated user ID, account ID, game user data, account
 * type and access token.
 */
using System;
using Newtonsoft.Json;

namespace CatCafe.Instances
{
    [Serializable]
    public class AccountInformationInstance
    {
        /// <summary>
        /// Each new instance gets its own freshly generated GUID string by default.
        /// </summary>
        public string UserID = System.Guid.NewGuid().ToString();
        public string AccountID;
        public UserGame<CatCafe.Data.CatCafePublicData> GameUserData;
        public Constants.AccountTypes AccountType = Constants.AccountTypes.GUEST;
        public string AccessToken;
    }
}
