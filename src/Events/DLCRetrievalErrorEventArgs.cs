/*
 * Carries the manifest item whose download failed, or null when the manifest itself failed, plus
 * the completion action to resume.
 */
using System;
using CatCafe.Data;

namespace CatCafe.Events
{
    public class DLCRetrievalErrorEventArgs : EventArgs
    {
        public ManifestItemData Item;
        public Action InterruptedAction;

        public DLCRetrievalErrorEventArgs(ManifestItemData item, Action interruptedAction)
        {
            Item = item;
            InterruptedAction = interruptedAction;
        }
    } 
}
