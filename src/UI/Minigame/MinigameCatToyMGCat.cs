/*
 * Runs a cat's side of a patting minigame. Awake finds the parent MinigameCatToy, and
 * BeginMinigame caches the collider and camera. The coroutines share the _isDragging flag.
 * DelayPat starts patting only while a drag is active and pushes back the next allowed start time.
 * DelayReturnToIdle waits a short buffer and then stops patting only if no drag has resumed.
 * Update does nothing once the game is over or before BeginMinigame has run.
 */
using System;
using System.Collections;
using CatCafe.Behaviours;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace CatCafe.UI.Minigame
{
    /// <summary>
    /// Handles the cats actions in the Minigame
    /// </summary>
    public class MinigameCatToyMGCat : MonoBehaviour 
    {
        Camera m_camera;
        MinigameCatToy _minigameGroomCat;
        BoxCollider2D _collider;

        private void Awake() 
        {
            // The MinigameCatToy must sit above this object in the hierarchy, because Update reads
            // its GameOver flag every frame.
            _minigameGroomCat = GetComponentInParent<MinigameCatToy>();
        }

        public void BeginMinigame() 
        {
            // BeginMinigame must run before this object does any work, since Update returns early
            // while _collider is still null.
            _collider = GetComponent<BoxCollider2D>();
            // Keeps x and y but puts the object on the z = 0 plane.
            _collider.transform.position = new Vector3(_collider.transform.position.x, _collider.transform.position.y, 0);
            m_camera = Camera.main;
        }

        float _patTimeoutBuffer = 0.3f;
        bool _isDragging;

        Vector3 _lastLocation;

        Coroutine _startPattingCoroutine;
        Coroutine _stopPattingCoroutine;

        DateTime _nextAvailableStartPatTime;

        float _beginPatCooldown = 0.2f;


        void Update() 
        {
            if (_minigameGroomCat.GameOver)
            {
                return;
            }

            if (_collider == null) 
            {
                return;
            }
        }

        /// <summary>
        /// Waits _patTimeoutBuffer seconds (0.3) and then checks _isDragging again, so a drag that
        /// restarts inside the buffer keeps patting going.
        /// </summary>
        IEnumerator DelayReturnToIdle() 
        {
            yield return new WaitForSeconds(_patTimeoutBuffer);

            if (!_isDragging) 
            {
                _minigameGroomCat.StopPatting();
            }
        }

        IEnumerator DelayPat() 
        {
            if (_isDragging) 
            {
                _minigameGroomCat.StartPatting();
            }
            // Uses wall-clock time, not game time. With the 0.2 cooldown, the next start is
            // allowed 0.2 s after this call, whether or not patting was started.
            _nextAvailableStartPatTime = DateTime.Now + TimeSpan.FromSeconds(_beginPatCooldown);
            yield return 0;
        }

        
    }
}
