/*
 * Generic event data wrapping a returned server result and an optional action that resumes the
 * interrupted work. The shortcut properties read straight through to RemoteData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UPlatform;

namespace CatCafe.Events
{
    public class RemoteErrorEventArgs<T> : EventArgs where T : UPlatform.ReturnedData
    {

        public T RemoteData
        {
            get;
            protected set;
        }
        public Action InterruptedAction
        {
            get;
            protected set;
        }

        #region Shortcut properties
        /// <summary>
        /// Each shortcut dereferences RemoteData, so reading one throws NullReferenceException when
        /// the args were built with null data.
        /// </summary>
        public bool HasErrors
        {
            get { return RemoteData.HasErrors(); }
        }
        public bool IsSuccessStatusCode
        {
            get { return RemoteData.IsSuccessStatusCode; }
        }
        public HttpStatusCode StatusCode
        {
            get { return RemoteData.StatusCode; }
        }
        public IList<int> Errors
        {
            get { return RemoteData.errors; }
        }
        #endregion
        /// <summary>
        /// Leaves InterruptedAction null.
        /// </summary>
        public RemoteErrorEventArgs(T remoteData)
        {
            RemoteData = remoteData;
        }
        public RemoteErrorEventArgs(T remoteData, Action interruptedAction)
        {
            RemoteData = remoteData;
            InterruptedAction = interruptedAction;
        }
    }
}
