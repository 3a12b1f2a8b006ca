/*
 * Event data that carries the callback to run once GDPR acceptance is given.
 */
using System;

namespace CatCafe.Events
{
    public class GDPRAcceptanceRequiredEventArgs : EventArgs
    {
        public Action OnGDPRAcceptance { get; private set; }

        public GDPRAcceptanceRequiredEventArgs(Action onGDPRAcceptance)
        {
            OnGDPRAcceptance = onGDPRAcceptance;
        }
    }
}
