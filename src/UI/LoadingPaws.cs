using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace CatCafe.UI
{
	/// <summary>
	/// Each child Graphic fades in, holds and fades out one after another, repeating until hidden.
	/// </summary>
	public class LoadingPaws : MonoBehaviour
	{
		[Tooltip("The delay between each paw showing")]
		public float DelayBetweenShow = 0.33f;
		[Tooltip("The time each paw is visible before it begins to fade out")]
		public float DelayBeforeEvaporate = 1.0f;
		[Tooltip("The amount of time it takes each paw to fade out")]
		public float EvaporationDuration = 1.0f;

		Graphic[] _elements = null;

		void Awake()
		{
			// caching the ui elements on Awake so that we don't have to call GetComponent again when the co-routine starts again.
			// since the co-routine running depends on the root gameobject being set to active or inactive (internal functionality of monobehaviour).
			_elements = GetComponentsInChildren<Graphic>();
		}

		public void Show()
		{
			// set game object to be active, so that the co-routine starts running again.
			gameObject.SetActive(true);
			StartAnimation();
		}

		public void Hide()
		{
			StopAnimation();

			// set game object to be inactive, so that the humans don't see it anymore.
			// still playing around with the co-routine state while it is inactive also introduced a crash for us (corrupted state thing).
			gameObject.SetActive(false);
		}

		private void StartAnimation()
		{
			StopAnimation();
			StartCoroutine(DoAnimate());
		}

		private void StopAnimation()
		{
			StopAllCoroutines();
		}

		/// <summary>
		/// Child 0 shows immediately; child i waits DelayBetweenShow * i. Example with 3 paws at
		/// defaults: the last appears at 0.66 s and the cycle lasts 0.99 + 1 + 1 = 2.99 s.
		/// </summary>
		private IEnumerator DoAnimate()
		{
			while (true)
			{
				for (int i = 0; i < _elements.Length; ++i)
				{
					var seq = DOTween.Sequence();
					if (i > 0)
					{
						// Instant fade to zero keeps later paws hidden during their delay,
						// including after the previous cycle.
						seq.Append(_elements[i].DOFade(0.0f, 0.0f));
						seq.AppendInterval(DelayBetweenShow * i);
					}
					seq.Append(_elements[i].DOFade(1.0f, 0.0f));
					seq.AppendInterval(DelayBeforeEvaporate);
					seq.Append(_elements[i].DOFade(0.0f, EvaporationDuration));
					seq.Play();
				}
				// The wait covers every paw's delay, hold and fade, so cycles never overlap.
				// Sequences keep running after StopAllCoroutines; only new cycles stop.
				yield return new UnityEngine.WaitForSeconds(DelayBetweenShow * _elements.Length + DelayBeforeEvaporate + EvaporationDuration);
			}
		}
	}
}
