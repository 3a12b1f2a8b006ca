/*
 * A treat the player drags and flicks upward for a cat to catch. While held, gravity is 0 and each
 * drag event adds a force toward the pointer. Release calls TakeFlight, which turns off the
 * collider and raises OnTreatThrown. FixedUpdate then switches gravity and drag between rising and
 * falling, lets the pointer steer for the first few steps, and raises OnTreatLeftBounds if the
 * treat leaves the bounds rect. That event leads through OnThrowFailed to a failure sound and
 * Reset. Update shrinks the treat as it rises and makes it catchable only while it falls at
 * minimum size.
 */
using System;
using CatCafe.Behaviours;
using CatCafe.Managers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.Minigame
{
    /// <summary>
    /// The thrown treat used in the treat minigame itself
    /// </summary>
    public class ThrowableCatTreat : InteractableBehaviour
    {
        /// <summary>
        /// Sizes in UI units. UpdateTreatSize moves from TreatDefaultSize at the start height to
        /// TreatMinSize at YDistanceLim.
        /// </summary>
        public float TreatDefaultSize = 100;
        public float TreatMinSize = 60;

        BoxCollider2D _boxCollider;
        Rigidbody2D _rigidbody2D;

        public BoxCollider2D TreatBounds;
        RectTransform _treatBoundsRect;

        public UnityEngine.UI.Image TreatImage { get; private set; }
        public RectTransform RectTransform { get; private set; }

        public float CurrentRectSize { get => RectTransform.sizeDelta.x; }

        public bool IsFalling { get => _rigidbody2D.velocity.y < 0; }

        public bool IsCatchable { get => _boxCollider.enabled; }

        ParticleSystem _particles;

        public RectTransform TreatArea;
        BoxCollider2D _treatAreaCollider;

        public BoxCollider2D FloorArea;
        RectTransform _floorAreaRect;

        [HideInInspector] public bool InFlight; // Whether the user has let the treat go
        /// <summary>
        /// The number of physics steps after release during which HandlePostReleaseInput still
        /// applies pointer force.
        /// </summary>
        const int IN_FLIGHT_INPUT_FRAMES = 4;
        int _inFlightFrameCounter;

        public bool TreatActive = true;

        float _initialInputBlockTimer = 1; // Wait before taking any player input (prevents 'click throughs')

        /// <summary>
        /// Gravity scales for three phases: in flight, falling in flight, and held.
        /// </summary>
        float DEFAULT_GRAVITY = 1;
        float FALLING_GRAVITY = 1.75f;
        float DRAGGING_GRAVITY = 0;

        public Vector3 InitialTreatAnchoredPosition { get; private set; }

        Vector3 _initialTreatPosition;
        /// <summary>
        /// The anchored y at which the treat reaches TreatMinSize. Reset sets it.
        /// </summary>
        public float YDistanceLim = 0;

        /// <summary>
        /// Linear drag while held or resting, while rising, and while falling.
        /// </summary>
        public float PreThrowDrag = 25;
        public float AscendingDrag = 0;
        public float DescendingDrag = 50;

        public bool IsDragging;

        Sequence _throwSequence;

        AudioManager _audioManager;
        Camera _mainCamera;

        [Inject]
        void Initialize(AudioManager audioManager)
        {
            _audioManager = audioManager;
        }

        void Awake()
        {
            _boxCollider = GetComponent<BoxCollider2D>();
            _rigidbody2D = GetComponent<Rigidbody2D>();
            TreatImage = GetComponent<Image>();
            RectTransform = GetComponent<RectTransform>();

            // TreatArea, TreatBounds and FloorArea must be assigned in the Inspector before Awake,
            // or these lookups throw.
            _treatAreaCollider = TreatArea.GetComponent<BoxCollider2D>();
            _treatBoundsRect = TreatBounds.GetComponent<RectTransform>();

            _particles = GetComponentInChildren<ParticleSystem>();
            _floorAreaRect = FloorArea.GetComponent<RectTransform>();

            _rigidbody2D.drag = PreThrowDrag;

            // The treat subscribes its own handlers, so each of the four events has at least one
            // listener before anything invokes it.
            OnCaughtByCat += HandleCaughtByCat;
            OnTreatThrown += HandleTreatThrown;
            OnTreatLeftBounds += HandleTreatLeftBounds;
            OnThrowFailed += HandleThrowFailed;

            _mainCamera = Camera.main;
        }

        protected override void Start()
        {
            base.Start();
            // Records the resting position that Reset restores and that UpdateTreatSize measures
            // height from.
            InitialTreatAnchoredPosition = RectTransform.anchoredPosition;
            _initialTreatPosition = transform.position;
            _particles.Stop();
        }

        private void Update()
        {
            // This counts down every frame, and OnDrag ignores input until it drops below 0.
            _initialInputBlockTimer -= Time.deltaTime;

            UpdateTreatSize();

            // Mathf.Lerp clamps its factor, so at or above YDistanceLim the size equals
            // TreatMinSize exactly. Catching is therefore possible only in flight, at full height,
            // and while moving down.
            MakeCatchable(InFlight && CurrentRectSize.Equals(TreatMinSize) && IsFalling);
        }

        private void FixedUpdate()
        {
            if (!TreatActive)
            {
                return;
            }

            // Counts number of frames where player can influence treat in flight
            _inFlightFrameCounter = InFlight ? _inFlightFrameCounter + 1 : 0;

            // Update treat gravity to account for falling state
            if (InFlight)
            {
                // In flight, gravity starts at 1 and rises to 1.75 once vertical velocity turns
                // negative. While held it is 0, so only drag forces move the treat.
                _rigidbody2D.gravityScale = DEFAULT_GRAVITY;
                {
                    if (IsFalling)
                    {
                        _rigidbody2D.gravityScale = FALLING_GRAVITY;
                    }
                }
            }
            else
            {
                _rigidbody2D.gravityScale = DRAGGING_GRAVITY;
            }

            // Update treat drag to account for falling state
            if (InFlight)
            {
                // No drag on the way up and heavy drag on the way down, which slows the fall
                // toward the cat.
                _rigidbody2D.drag = _rigidbody2D.velocity.y > 0 ? AscendingDrag : DescendingDrag;
            }

            // Allow player to influence after release
            HandlePostReleaseInput();

            // Run check for treat leaving bounds
            if (!IsTreatInBounds())
            {
                // This runs on every active physics step, held or not. The chain ends in Reset,
                // which moves the treat back to its start position inside the bounds.
                OnTreatLeftBounds.Invoke();
            }
        }


        public override void OnBeginDrag(PointerEventData data)
        {
            base.OnBeginDrag(data);


            // Keeps the treat uncatchable while the player holds it.
            MakeCatchable(false);
            IsDragging = true;
        }

        public override void OnDrag(PointerEventData data)
        {
            base.OnDrag(data);

            // Ignores drags during the first second and any drag that did not begin through
            // OnBeginDrag.
            if (_initialInputBlockTimer > 0 || !IsDragging)
            {
                return;
            }

            Vector3 mousePos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
            // Puts the point on the treat area's z plane so that bounds.Contains compares in that
            // plane.
            mousePos.z = _treatAreaCollider.transform.position.z;

            bool holdingInsideBounds = _treatAreaCollider.bounds.Contains(mousePos);

            // The pull grows with distance. A pointer 3 units to the right adds a force of (30,
            // 0), and PreThrowDrag 25 damps the motion.
            Vector3 dif = (mousePos - RectTransform.position) * 10;
            _rigidbody2D.AddForce(dif);
        }

        public override void OnEndDrag(PointerEventData data)
        {
            base.OnEndDrag(data);

            // A release counts as a throw only if the drag began on this treat.
            if (IsDragging)
                TakeFlight();
        }

        public void HandlePostReleaseInput()
        {
            // Steers only on flight steps 1 to 4. After Reset or before release, the counter is 0
            // and nothing is added.
            if (_inFlightFrameCounter > 0 && _inFlightFrameCounter <= IN_FLIGHT_INPUT_FRAMES)
            {
                Vector3 flightForce = (_mainCamera.ScreenToWorldPoint(Input.mousePosition) - RectTransform.position) * 2;
                _rigidbody2D.AddForce(flightForce);

                // When the treat rises faster than 20, this adds a small downward force on each of
                // these steps.
                if (_rigidbody2D.velocity.y > 20)
                {
                    _rigidbody2D.AddForce(Vector2.down * 4);
                }
            }
        }

        /// <summary>
        /// Stops the treat and halts FixedUpdate processing through TreatActive. It hides the image
        /// and plays particles for 0.5 s, then shows the image again and raises OnThrowFailed,
        /// which resets the treat.
        /// </summary>
        public void RunFailedThrowFeedback()
        {
            TreatActive = false;
            _throwSequence.Kill();

            TreatImage.enabled = false;
            _rigidbody2D.velocity = new Vector2(0, 0);
            _rigidbody2D.gravityScale = 0;

            Sequence feedbackSequence = DOTween.Sequence();
            _particles.Play();

            feedbackSequence.AppendInterval(0.5f).OnComplete(() => {
                TreatImage.enabled = true;
                _particles.Stop();
                OnThrowFailed.Invoke();
            });
        }

        /// <summary>
        /// Puts the treat back at rest: active, not held, still, at its start position and default
        /// size, with pre-throw drag. FixedUpdate then sets gravity to 0 and zeroes the flight
        /// counter because InFlight is false.
        /// </summary>
        public void Reset(float yLim = 0)
        {
            TreatActive = true;
            gameObject.SetActive(true);
            IsDragging = false;
            YDistanceLim = yLim;
            _throwSequence.Kill();
            _rigidbody2D.velocity = new Vector2(0, 0);
            _rigidbody2D.drag = PreThrowDrag;
            RectTransform.anchoredPosition = InitialTreatAnchoredPosition;
            RectTransform.DOSizeDelta(new Vector2(TreatDefaultSize, TreatDefaultSize), 0);
            InFlight = false;
        }

        public void TakeFlight()
        {
            InFlight = true;
            // The collider stays off until Update finds the catchable conditions.
            _boxCollider.enabled = false;
            _audioManager.PlaySFX(Enums.AudioEvent.SwooshOut);
            OnTreatThrown.Invoke();
        }

        public void MakeCatchable(bool catchable)
        {
            _boxCollider.enabled = catchable;
        }

        void UpdateTreatSize()
        {
            // The fraction of the climb from the start to YDistanceLim. With a start y of 0 and a
            // limit of 400, y = 200 gives 0.5, so the size is 80. Below the start the clamped Lerp
            // gives 100.
            float sizeModifier = (RectTransform.anchoredPosition.y - InitialTreatAnchoredPosition.y) / (YDistanceLim - InitialTreatAnchoredPosition.y);
            float newTreatSize = Mathf.Lerp(TreatDefaultSize, TreatMinSize, sizeModifier);

            // A zero-duration tween, applied every frame.
            RectTransform.DOSizeDelta(new Vector2(newTreatSize, newTreatSize), 0);
        }

        public bool IsTreatInBounds()
        {
            return IsTreatOverRectTransform(_treatBoundsRect);
        }

        public bool IsTreatOverFloor()
        {
            return IsTreatOverRectTransform(_floorAreaRect);
        }

        /// <summary>
        /// Uses the rect's width for both axes and allows a full width on each side of its anchored
        /// position. For example, a 500-wide rect at (0, 0) accepts a treat whose x and y are both
        /// in (-500, 500).
        /// </summary>
        public bool IsTreatOverRectTransform(RectTransform rectTransform)
        {
            var treatTransformAnchoredPosition = rectTransform.anchoredPosition;
            var treatTransformSizeDelta = new Vector2(rectTransform.rect.width, rectTransform.rect.width);
            var currentTreatAnchoredPosition = RectTransform.anchoredPosition;

            return currentTreatAnchoredPosition.x > treatTransformAnchoredPosition.x - treatTransformSizeDelta.x &&
                currentTreatAnchoredPosition.x < treatTransformAnchoredPosition.x + treatTransformSizeDelta.x &&
                currentTreatAnchoredPosition.y > treatTransformAnchoredPosition.y - treatTransformSizeDelta.y &&
                currentTreatAnchoredPosition.y < treatTransformAnchoredPosition.y + treatTransformSizeDelta.y;
        }

        public delegate void OnCaughtByCatHandler();
        public delegate void OnThrowFailedHandler();
        public delegate void OnTreatLeftBoundsHandler();
        public delegate void OnTreatThrownHandler();

        public event OnCaughtByCatHandler OnCaughtByCat;
        public event OnTreatThrownHandler OnTreatThrown;
        public event OnTreatLeftBoundsHandler OnTreatLeftBounds;
        public event OnThrowFailedHandler OnThrowFailed;

        public void HandleCaughtByCat()
        {

        }

        public void HandleTreatThrown()
        {
            
        }

        public void HandleTreatLeftBounds()
        {
            // Treats leaving the bounds as a failed throw.
            OnThrowFailed.Invoke();
        }

        public void HandleThrowFailed()
        {
            _audioManager.PlaySFX(Enums.AudioEvent.MinigameIncorrectAction);
            // Called without an argument, so YDistanceLim goes back to 0.
            Reset();
        }

        public void OnTriggerEnter2D(Collider2D collision)
        {
            // Fires only while the collider is enabled, which happens only when the treat is
            // catchable. It then raises OnCaughtByCat for all listeners.
            if (collision.GetComponent<ThrowTreatMGCat>() != null)
            {
                OnCaughtByCat();
            }
        }

    }
}
