/*
 * Event data for a failed add-account request, exposing the returned EmptyData as read-only once
 * constructed.
 */
using System;
using UnityEngine;
using UPlatform;

namespace CatCafe.Events
{
    public class AddAccountErrorEventArgs : EventArgs
    {
        public EmptyData AddAccountData
        {
            get; private set;
        }
        public AddAccountErrorEventArgs(EmptyData addAccountData)
        {
            this.AddAccountData = addAccountData;
        }
    }   
}
