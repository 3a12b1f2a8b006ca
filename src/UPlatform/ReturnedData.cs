/*
 * Serializable result of a request: HTTP status, a success flag, numeric error codes and a cache
 * file name.
 */
using System.Collections.Generic;
using System.Net;

namespace UPlatform
{
    [System.Serializable]
    public class ReturnedData
    {
        public List<int> errors = new List<int>();
        public HttpStatusCode StatusCode;
        public bool IsSuccessStatusCode;
        public string cacheFileName;

        /// <summary>
        /// A failed status or any error code counts as an error.
        /// </summary>
        public bool HasErrors()
        {
            return !IsSuccessStatusCode || errors.Count != 0;
        }

        /// <summary>
        /// Offline, one NoConnection code and one Cancel code are ignored, because List.Remove
        /// drops only the first match. E.g. a failed status with errors [NoConnection] gives false
        /// even though the status failed, while [NoConnection, NoConnection] still gives true.
        /// </summary>
        public bool HasErrors(bool inOfflineMode)
        {
            if (inOfflineMode && HasErrors())
            {
                List<int> errorsToTest = new List<int>(errors);
                errorsToTest.Remove((int) CommonErrorCodes.NoConnection);
                errorsToTest.Remove((int) CommonErrorCodes.Cancel);
                return errorsToTest.Count > 0;
            }
            
            return HasErrors();
        }
    }
}
