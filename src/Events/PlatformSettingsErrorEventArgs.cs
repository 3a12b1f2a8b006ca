/*
 * Event data for a failed settings fetch. It holds the raw response, which can be null, and the
 * continuation that resumes loading.
 */
using System;
using UnityEngine;
using UPlatform;
using CatCafe.Data;

namespace CatCafe.Events
{
    public class PlatformSettingsErrorEventArgs : EventArgs
    {
        public JsonData Data
        {
            get; private set;
        }
        public Action InterruptedAction
        {
            get; private set;
        }
        public PlatformSettingsErrorEventArgs(JsonData data, Action interruptedAction)
        {
            Data = data;
            InterruptedAction = interruptedAction;
        }
    }   
}
