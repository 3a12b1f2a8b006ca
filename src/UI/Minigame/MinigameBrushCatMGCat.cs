/*
 * Cat target in the brushing minigame, read from the mouse in Update. Update waits until
 * BeginMinigame has set the collider, and it stops when the game is over. A press starts patting
 * at most once per cooldown. A release asks to return to idle after a short buffer. While the
 * button is held over the cat, horizontal mouse movement is turned into cleanliness on the parent
 * minigame.
 */
using UnityEngine;

namespace CatCafe.UI.Minigame
{
    public class MinigameBrushCatMGCat : MonoBehaviour
    {
        Camera m_camera;
        MinigameBrushCat _minigameGroomCat;

        /// <summary>
        /// Seconds after release before patting stops; a new press within this time keeps the cat
        /// in the patting state.
        /// </summary>
        private float _patTimeoutBuffer = 0.3f;
        /// <summary>
        /// Minimum seconds between two StartPatting calls.
        /// </summary>
        private float _beginPatCooldown = 0.2f;

        private BoxCollider2D _collider;

        private bool _isDragging;

        private Vector3 _lastLocation;

        private Coroutine _startPattingCoroutine;
        private Coroutine _stopPattingCoroutine;

        private System.DateTime _nextAvailableStartPatTime;

        private void Awake()
        {
            _minigameGroomCat = GetComponentInParent<MinigameBrushCat>();
        }

        public void BeginMinigame()
        {
            _collider = GetComponent<BoxCollider2D>();
            // Sets the object's z to 0 before the camera is cached.
            _collider.transform.position = new Vector3(_collider.transform.position.x, _collider.transform.position.y, 0);

            m_camera = Camera.main;
        }

        void Update()
        {

            if (_minigameGroomCat.GameOver == true)
            {
                return;
            }

            // The collider is set only in BeginMinigame, so input is ignored until that call.
            if (_collider == null)
            {
                return;
            }

            Vector3 mousePos = m_camera.ScreenToWorldPoint(Input.mousePosition);
            // Matching z lets bounds.Contains compare the pointer in the collider's own plane.
            mousePos.z = transform.position.z;

            //Start patting
            if (Input.GetKeyDown(KeyCode.Mouse0))
            {   
                _isDragging = true;
                // A new press measures from where it lands.
                _lastLocation = mousePos;
                if(_startPattingCoroutine != null)
                {   
                    StopCoroutine(_startPattingCoroutine);
                }

                // _nextAvailableStartPatTime starts at DateTime's default minimum, so the first
                // press always passes.
                if(System.DateTime.Now > _nextAvailableStartPatTime)
                {
                    _startPattingCoroutine = StartCoroutine(DelayPat());
                }
            }
            //Stopped patting
            else if (Input.GetKeyUp(KeyCode.Mouse0))
            {
                _isDragging = false;

                if(_stopPattingCoroutine != null)
                {        
                    StopCoroutine(_stopPattingCoroutine);
                }

                // Only the latest release's delay is kept, because the previous one is stopped
                // first.
                _stopPattingCoroutine = StartCoroutine(DelayReturnToIdle());
           }

            //While patting
            if (_isDragging == true)
            {
                if (_collider.bounds.Contains(mousePos) == true)
                {
                    //Calculate the amount added to clean amount based on mouse movement
                    float newCleanliness = Mathf.Abs(((_lastLocation.x - mousePos.x) * 5));
                    // Only horizontal movement counts. Example: the mouse moves from x 1.2 to x
                    // 1.0 in one frame, so 0.2 × 5 adds 1 cleanliness.
                    _minigameGroomCat.addCleanliness(newCleanliness);
                }
            }

            // Tracked every frame; a new press measures from where it lands.
            _lastLocation = mousePos;
        }

        private System.Collections.IEnumerator DelayReturnToIdle()
        {
            yield return new WaitForSeconds(_patTimeoutBuffer);
            // The check runs after the wait, so a press during the buffer cancels the stop.
            if(_isDragging == false)
            {
                _minigameGroomCat.StopPatting();
            }
        }

        /// <summary>
        /// StartCoroutine runs this body up to its yield at once, so StartPatting and the new
        /// cooldown take effect in the same frame as the press.
        /// </summary>
        private System.Collections.IEnumerator DelayPat()
        {
           
            if (_isDragging == true)
            {
                _minigameGroomCat.StartPatting();
            }

            _nextAvailableStartPatTime = System.DateTime.Now + System.TimeSpan.FromSeconds(_beginPatCooldown);

            yield return null;

        }
    }
}
