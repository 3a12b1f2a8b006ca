/*
 * Shows a countdown text until an expiry time. SetInteractionTime restarts TimerRoutine, which
 * shows the widget for 4 seconds and then updates the text every frame from TimeManager's clock.
 * When under 15 seconds remain it shows the widget again for 15 seconds, and it deactivates the
 * widget on expiry. The fade and peek overrides drive the TextMesh alpha and share
 * _widgetDisplayCooldown.
 */
namespace CatCafe.Animators {
	using System.Collections;
	using Runaway.Extensions;
	using UnityEngine;
	using CatCafe.Managers;
	using Zenject;
	using System;

	public class CustomerTimer : BehaviourWidget {
		TextMesh _interactionTimerText;
		Coroutine _timerCoroutine;
		TimeManager _timeManager;

		[Inject]
		void Initialize(TimeManager timeManager) {
			_timeManager = timeManager;
			_interactionTimerText = transform.SearchForNamedChild<TextMesh>("TimerText");
			_interactionTimerText.GetComponent<MeshRenderer>().sortingLayerName = "FrontEffects";
		}

		public void SetInteractionTime(DateTime expiryTime) {
			// Stopping the old routine first leaves only one countdown writing the text.
			if (_timerCoroutine != null)
				StopCoroutine(_timerCoroutine);
			_timerCoroutine = StartCoroutine(TimerRoutine(expiryTime));
		}

		protected override void SetDisplayWidget(bool show) {
			if (show && _widgetIsActive) {
				_interactionTimerText.gameObject.SetActive(true);
			} else {
				_interactionTimerText.gameObject.SetActive(false);
			}
		}

		protected override void SetWidgetAlpha(float alpha) {
			var textColor = _interactionTimerText.color;
			textColor.a = alpha;
			_interactionTimerText.color = textColor;
		}

		protected override IEnumerator FadeWidget(bool fadingIn) {
			WantsToShow = fadingIn;

			if (fadingIn) {
				// Alpha starts from 0 only when the widget is inactive; an active widget fades in
				// from its current alpha.
				if (!_widgetIsActive) {
					SetWidgetActive(true);
					SetWidgetAlpha(0);
				}

				while (_interactionTimerText.color.a < 1.0f) {
					var newAlpha = _interactionTimerText.color.a + (Time.deltaTime * WIDGET_FADE_IN_SPEED);
					SetWidgetAlpha(newAlpha);
					yield return 0;
				}
			} else {
				while (_interactionTimerText.color.a > 0.0f) {
					var newAlpha = _interactionTimerText.color.a - (Time.deltaTime * WIDGET_FADE_OUT_SPEED);
					SetWidgetAlpha(newAlpha);
					yield return 0;
				}

				SetWidgetActive(false);
			}
		}
		protected override IEnumerator PeekAtWidgetRoutine(float duration) {
			while (_furnitureManager.IsFurnitureModeActive()) {
				yield return 0;
			}

			if (!_widgetIsActive || _interactionTimerText.color.a < 1.0f) {
				BeginFadeWidget(true);
			}

			// A peek only lengthens the shared cooldown: with 10 seconds left, a 4-second peek
			// keeps 10, while a 15-second peek raises it to 15.
			if (duration > _widgetDisplayCooldown)
				_widgetDisplayCooldown = duration;

			while (_widgetDisplayCooldown > 0.0f) {
				_widgetDisplayCooldown -= Time.deltaTime;
				yield return 0;
			}

			BeginFadeWidget(false);
		}

		public void SetTimerPostion(Vector2 position) {
			_interactionTimerText.transform.position = position;
		}

		IEnumerator TimerRoutine(DateTime expiryTime) {
			PeekAtWidget(4f);

			var timeToTake = expiryTime - _timeManager.GetTime();
			int secondsRemainingWhenShowTimer = 15;
			var showRemainingTime = false;

			while (timeToTake > TimeSpan.Zero) {
				// The 15-second peek fires once, on the first frame with under 15 seconds left.
				if(!showRemainingTime && timeToTake < TimeSpan.FromSeconds(secondsRemainingWhenShowTimer)) {
					showRemainingTime = true;
					PeekAtWidget(secondsRemainingWhenShowTimer);
				}
				timeToTake = expiryTime - _timeManager.GetTime();
				_interactionTimerText.text = TimeManager.GetFriendlyTimeString(timeToTake, true);
				yield return null;
			}

			SetWidgetActive(false);
		}
	}
}
