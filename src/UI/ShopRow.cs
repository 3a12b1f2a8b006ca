/*
 * Shop layout row with a localized title and an optional countdown. While the row is enabled, a
 * coroutine rewrites the countdown text every frame from the time left until the expiry set by
 * AddTimer, measured against TimeManager's localised time. AddTimer also moves the title to the
 * top-left corner and shows the countdown.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Runaway.Extensions;
using CatCafe.Data;
using CatCafe.Managers;
using CatCafe.Localization;
using System;

namespace CatCafe.UI
{
    public class ShopRow : StackedRowsLayoutElement
    {
        private RectTransform _title;
        private RectTransform _countdown;
        private Text _countdownText;
        private LocalizedText _localizedTitleText;
        private DateTime _expiryTime;
        private Coroutine _countingDown;

        /// <summary>
        /// Offset that AddTimer applies to the title relative to its top-left anchor and pivot.
        /// </summary>
        private static readonly Vector2 TITLE_LEFT_ALIGNED_SPACING = new Vector2(-10, 25);

        public bool IsTitleVisible
		{
			get {
                return _title.gameObject.activeSelf;
            }
			set {
                _title.gameObject.SetActive(value);
            }
		}

        [Inject] private TimeManager _timeManager;

        protected override void Awake()
        {
            base.Awake();

            _title = transform.SearchForNamedChild<RectTransform>("Title");
            _localizedTitleText = _title.GetComponentInChildren<LocalizedText>();

            _countdown = transform.SearchForNamedChild<RectTransform>("Countdown");
            _countdownText = _countdown.GetComponentInChildren<Text>();
        }

        /// <summary>
        /// Stops any previous countdown coroutine before starting a new one, so only one loop runs
        /// at a time.
        /// </summary>
        private void OnEnable()
        {
            if (_countingDown != null)
            {
                StopCoroutine(_countingDown);
            }
            _countingDown = StartCoroutine(DoUpdateCountdownText());
        }

        /// <summary>
        /// Stops the loop while the row is disabled; OnEnable starts a fresh one.
        /// </summary>
        private void OnDisable()
        {
            if (_countingDown != null)
            {
                StopCoroutine(_countingDown);
            }
        }

        public void SetLocalisedTitle(string key)
        {
            _localizedTitleText.SetKeyAndUpdate(key);
        }

        /// <summary>
        /// Vector2.up is (0,1), so the anchors and pivot move to the top-left corner before the
        /// offset is applied.
        /// </summary>
        public void AddTimer(DateTime expiryTime)
        {
            _expiryTime = expiryTime;

            _title.anchorMin = Vector2.up;
            _title.anchorMax = Vector2.up;
            _title.pivot = Vector2.up;
            _title.anchoredPosition = TITLE_LEFT_ALIGNED_SPACING;

            _countdown.gameObject.SetActive(true);
        }

        /// <summary>
        /// Updates once per frame while the row is enabled, whether or not AddTimer was called. The
        /// span is the expiry minus the current localised time, so it becomes negative once the
        /// expiry has passed.
        /// </summary>
        private IEnumerator DoUpdateCountdownText()
        {
            while (true)
            {
                //Countdown text
                string countdownText = TimeManager.GetFriendlyTimeString(_expiryTime - _timeManager.GetLocalisedTime(), true);
                _countdownText.text = countdownText;

                yield return null;
            }
        }

        public class Factory : Factory<ShopRow>
        {
        }
    }
}
