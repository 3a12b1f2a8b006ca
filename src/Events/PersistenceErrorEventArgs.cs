/*
 * Event data for a persistence failure, carrying the affected user data, which pairs the world
 * state with public data, and the action that was under way when the failure happened.
 */
using CatCafe.Data;
using CatCafe.Instances;
using System;
using UPlatform;

namespace CatCafe.Events
{
    public class PersistenceErrorEventArgs : EventArgs
    {
        public UserData<WorldInstance, CatCafePublicData> UserData { get; private set; }
        public Action InterruptedAction { get; private set; }

        public PersistenceErrorEventArgs(UserData<WorldInstance, CatCafePublicData> userData, Action interruptedAction)
        {
            UserData = userData;
            InterruptedAction = interruptedAction;
        }
    }
}
