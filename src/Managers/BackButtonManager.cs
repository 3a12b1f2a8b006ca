/*
 * Keeps a list of back-button handlers, each with a tag and a priority. When the back button is
 * triggered, handlers run from highest priority to lowest, and the first one that returns true
 * consumes the press. Registering a tag that already exists updates that entry in place, so each
 * tag appears at most once. Removing an unknown tag does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using System.Linq;
using CatCafe.UIControllers;

namespace CatCafe.Managers
{
    public class BackButtonManager
    {
        IList<BackButtonEvent> _backButtonEvents = new List<BackButtonEvent>();

        /// <summary>
        /// Updates or adds by tag. If the tag is already registered, its action and priority are
        /// overwritten, so calling this again with a new priority moves an existing handler rather
        /// than adding a second one.
        /// </summary>
        public void AddBackButtonAction(string tag, BackButtonAction backButtonAction, int priority)
        {
            var existingEvent = _backButtonEvents.FirstOrDefault(i => i.Tag == tag);

            if (existingEvent != null)
            {
                existingEvent.Priority = priority;
                existingEvent.BackButtonAction = backButtonAction;
            }
            else
            {
                _backButtonEvents.Add(new BackButtonEvent(tag, backButtonAction, priority));
            }
        }

        public void RemoveBackButtonAction(string tag)
        {
            var existingEvent = _backButtonEvents.FirstOrDefault(i => i.Tag == tag);

            if (existingEvent != null)
            {
                _backButtonEvents.Remove(existingEvent);
            }
        }

        public void TriggerBackButton()
        {
            Debug.Log("Back button!");

            // OrderByDescending is stable, so handlers with equal priority are tried in the order
            // they were first added. If every handler returns false, or none is registered, only
            // the final log line runs.
            foreach (var backButtonEvent in _backButtonEvents.OrderByDescending(i => i.Priority))
            {
                if (backButtonEvent.BackButtonAction())
                {
                    Debug.LogFormat("Back button function found: {0}", backButtonEvent.Tag);
                    return;
                }
            }

            Debug.Log("No valid back button action found!");
        }

        /// <summary>
        /// Returns true when the handler dealt with the press, which stops the search. Returning
        /// false lets lower-priority handlers try.
        /// </summary>
        public delegate bool BackButtonAction();
        class BackButtonEvent
        {
            public string Tag;
            public BackButtonAction BackButtonAction;
            public int Priority;

            public BackButtonEvent(string tag, BackButtonAction backButtonAction, int priority)
            {
                Tag = tag;                
                BackButtonAction = backButtonAction;
                Priority = priority;
            }        
        }
    }
}
