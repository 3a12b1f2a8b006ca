/*
 * Shows a short text that drifts upward and removes itself after a set lifetime. The factory
 * parents it under the floaty text canvas unless another parent is given, places it, sets its
 * lifetime and, by default, translates the text as a localization key. Setting Text schedules a
 * one-frame-delayed resize of the panel to the text plus padding. Start schedules destruction, and
 * Update eases the anchored position toward a point FloatDistance above the start.
 */
using CatCafe.Managers;
using CatCafe.UI.Canvases;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.Effects
{
    /// <summary>
    /// Floating text that eases upward by FloatDistance and destroys itself DeathTimer seconds
    /// after Start.
    /// </summary>
    public class FloatyTextBehaviour : UIBehaviour
    {
        public class Factory : Factory<FloatyTextBehaviour>
        {
            private Transform _menuPanelCanvas;
            private LocalizationManager _localizationManager;

            [Inject]
            public void Initialise(FloatyTextCanvas menuPanelCanvas, LocalizationManager localizationManager)
            {
                _menuPanelCanvas = menuPanelCanvas.transform;
                _localizationManager = localizationManager;
            }

            /// <summary>
            /// Position is set in world space before reparenting, which keeps it, and the scale is
            /// reset afterwards so the new parent's scale does not carry over. An empty text keeps
            /// the prefab's text and schedules no resize.
            /// </summary>
            public FloatyTextBehaviour Create(string text, Vector2 position, float deathTimer = 2.5f, Transform parent = null, bool localize = true)
            {
                FloatyTextBehaviour behaviour = Create();

                if (parent == null)
                    parent = _menuPanelCanvas;

                behaviour.transform.position = position;
                behaviour.transform.SetParent(parent);
                behaviour.transform.localScale = Vector3.one;
                // Must be set here, before Start reads it to schedule destruction and Update uses
                // it as the smoothing time.
                behaviour.DeathTimer = deathTimer;

                if (!string.IsNullOrEmpty(text))
                {
                    behaviour.Text = localize ? _localizationManager.GetString(text) : text;
                }

                return behaviour;
            }
        }

        /// <summary>
        /// This text's lifespan in seconds
        /// </summary>
        [Tooltip("This text's lifespan in seconds")]
        public float DeathTimer;
        /// <summary>
        /// The distance that this text will move vertically over its lifespan
        /// </summary>
        [Tooltip("The distance that this text will move vertically over its lifespan")]
        public float FloatDistance = 100f;
        [Header("Padding")]
        public float VerticalPadding = 12f;
        public float HorizontalPadding;

        public string Text
        {
            get
            {
                return text.text;
            }

            set
            {
                text.text = value;

                // Only one resize is pending at a time, so several sets in one frame lead to a
                // single resize.
                if (updateSize == null)
                {
                    updateSize = StartCoroutine(UpdateSize());
                }
            }
        }

        private Text text;
        /// <summary>
        /// Hides Component.transform; inside this class, including the factory, transform means
        /// this RectTransform, filled in Awake.
        /// </summary>
        private RectTransform transform;
        private Coroutine updateSize;

        private Vector2 velocity;
        private Vector2 targetPosition;

        private void Awake()
        {
            text = GetComponentInChildren<Text>();
            transform = GetComponent<RectTransform>();
        }

        private void Start()
        {
            Destroy(gameObject, DeathTimer);
            // Starting at (0, 0) with the default distance, the target is (0, 100).
            targetPosition = transform.anchoredPosition + Vector2.up * FloatDistance;
            velocity = Vector2.zero;
        }

        private void Update()
        {
            // SmoothDamp's smoothing time is DeathTimer, roughly how long it takes to reach the
            // target, with no speed cap.
            Vector2 pos = Vector2.SmoothDamp(transform.anchoredPosition, targetPosition, ref velocity, DeathTimer, float.MaxValue, Time.deltaTime);
            transform.anchoredPosition = pos;
        }

        private System.Collections.IEnumerator UpdateSize()
        {
            //Waiting a frame is required for Unity UI in order for it to recognise whether the size has changed,
            //otherwise the size change at the end of the frame won't be registered as changes
            yield return null;

            MatchSizeToText();

            updateSize = null;
        }

        /// <summary>
        /// With text 80 by 20 and the default padding of 12 vertical and 0 horizontal, the panel
        /// becomes 80 by 32.
        /// </summary>
        private void MatchSizeToText()
        {
            Vector2 size = text.rectTransform.sizeDelta;
            size.y += VerticalPadding;
            size.x += HorizontalPadding;

            transform.sizeDelta = size;
        }
    }
}
