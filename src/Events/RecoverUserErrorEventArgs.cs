/*
 * Error event carrying the RecoveredUserData, typed with CatCafePublicData, from a failed user
 * recovery.
 */
using System;
using CatCafe.Data;

namespace CatCafe.Events
{
    public class RecoverUserErrorEventArgs : EventArgs
    {
        public UPlatform.RecoveredUserData<CatCafePublicData> RecoveredUserData { get; private set; }

        public RecoverUserErrorEventArgs(UPlatform.RecoveredUserData<CatCafePublicData> recoveredUserData)
        {
            RecoveredUserData = recoveredUserData;
        }
    }
}
