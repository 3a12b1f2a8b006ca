/*
 * Records when the game pauses, measures the pause length on resume, and notifies subscribers
 * through two delegate fields.
 */
using System;
using CatCafe.Injection;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    public class GamePauseManager
	{
		// --------------------------------------------
		// PUBLIC MEMBERS/FIELDS
		// --------------------------------------------
		public OnGamePausedHandler OnGamePaused;
        public OnGameResumedHandler OnGameResumed;
        public TimeSpan PauseDuration { get; private set; }
        private FacebookManager _facebookManager;
        private GlobalSettings _globalSettings;
	    private DateTime _pauseStart;

	    [Inject]
	    void Initialize(FacebookManager facebookManager, GlobalSettings globalSettings)
	    {
	        _facebookManager = facebookManager;
	        _globalSettings = globalSettings;
	    }

        public void TriggerOnGamePaused()
        {
            Debug.Log("Game paused!");
            if(OnGamePaused != null)
                OnGamePaused();

            // The start time is stamped after the handlers run, so their work is excluded from
            // PauseDuration.
            _pauseStart = DateTime.Now;
        }

        public void TriggerOnGameResumed()
        {
            // Without an earlier pause, _pauseStart is default(DateTime), so the duration is
            // measured from year 1.
            PauseDuration = DateTime.Now - _pauseStart;
            Debug.Log("Resumed! Game was paused for " + PauseDuration.ToString());
                    
            // The Facebook activation event is logged only when saves are not local and a manager
            // was injected.
            if(!_globalSettings.SaveLocally && _facebookManager != null)
            {
                _facebookManager.LogAppActivationEvent();
            }
            
            if (OnGameResumed != null)
                OnGameResumed();

        }

        public delegate void OnGamePausedHandler();
		public delegate void OnGameResumedHandler();
	}
}
