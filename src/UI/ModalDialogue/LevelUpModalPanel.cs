/*
 * Level-up modal that slides a swinging sign and its pole on screen, shows the new level and up to
 * three reward boxes, and loops glow fades on its lightbulbs. Injection finds every child
 * reference and registers the back button. AnimateIn runs the slide-and-swing sequence and starts
 * the bulbs at the same time. AnimateOut slides both pieces away, then kills the looping bulb
 * sequences kept in _activeSequences before deactivating the panel.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using Zenject;
using CatCafe.Localization;
using CatCafe.Managers;
using Runaway.Extensions;

namespace CatCafe.UI.ModalDialogue
{
	public class LevelUpModalPanel : ModalDialoguePanel
	{
		Text _level;
		private LocalizedText _localizedLevel;

		Text _rewardDescription1;
		Image _rewardSprite1;

		Text _rewardDescription2;
		Image _rewardSprite2;

		Text _rewardDescription3;
		Image _rewardSprite3;

		GameObject _container;
		List<Image> _lightbulbGlows;
		List<Sequence> _activeSequences;

		GameObject _levelPole;

		/// <summary>
		/// Peak swing angle in degrees; each later swing uses a fraction of it.
		/// </summary>
		public float RotationCap = 15f;

		/// <summary>
		/// X positions used for the slide; the Y values are fixed in code, with the container
		/// placed 10 units above the pole.
		/// </summary>
		public float OffScreenPosition;
		public float OnScreenPosition;

		[Inject]
		void Initialize(BackButtonManager backButtonManager)
		{
			GetReferencesInternal ();
			InitialiseBackButton(backButtonManager, "LevelUpModal", 300);
		}

		private void Start()
		{
			
		}

		private void GetReferencesInternal()
		{
			_container = transform.SearchForNamedChild("Container").gameObject;

			_level = _container.transform.SearchForNamedChild<Text> ("Level");
			_localizedLevel = _level.GetComponent<LocalizedText> ();

			_rewardDescription1 = _container.transform.SearchForNamedChild<Text>("Boxes/Box/ItemName");
			_rewardSprite1 = _container.transform.SearchForNamedChild<Image> ("Boxes/Box/ItemImage");

			_rewardDescription2 = _container.transform.SearchForNamedChild<Text>("Boxes/Box2/ItemName");
			_rewardSprite2 = _container.transform.SearchForNamedChild<Image> ("Boxes/Box2/ItemImage");

			_rewardDescription3 = _container.transform.SearchForNamedChild<Text>("Boxes/Box3/ItemName");
			_rewardSprite3 = _container.transform.SearchForNamedChild<Image> ("Boxes/Box3/ItemImage");

			_levelPole = transform.SearchForNamedChild ("Pole").gameObject;

			_lightbulbGlows = new List<Image> ();
			// Collects Glow1 through Glow14, so the list holds fourteen images.
			for (int i = 1; i < 15; i++)
			{
				_lightbulbGlows.Add(_container.transform.SearchForNamedChild<Image>("Glow" + i, true));
			}

			_activeSequences = new List<Sequence> ();

			AnimationSpeed = 5f;
		}

		public override IEnumerator AnimateIn()
		{
			_audioManager.PlaySFX (CatCafe.Enums.AudioEvent.LevelUp);
			_audioManager.PlaySFX(SoundEventIn);

			// Both pieces reset off screen before every showing, so repeat openings start from the
			// same place.
			_container.transform.localPosition = new Vector3 (OffScreenPosition, 490, 0);
			_levelPole.transform.localPosition = new Vector3 (OffScreenPosition, 480, 0);

			// Tilts the container back while it waits for the slide, outside the sequence, so it
			// overlaps the slide.
			_container.transform.DORotate (new Vector3 (0, 0, -RotationCap), 0.4f).SetEase (Ease.OutQuad);

			var sequence = DOTween.Sequence ();

			// After the 0.5 second slide, the swing is damped: with RotationCap 15 it goes to 15,
			// -5, 2.5, about -1.67, then 0, about 2.1 seconds in all.
			sequence
			.AppendCallback (() => {
				_container.transform.DOLocalMove (new Vector3 (OnScreenPosition, 490, 0), 0.5f, false);
				_levelPole.transform.DOLocalMove (new Vector3 (OnScreenPosition, 480, 0), 0.5f, false);
			})
			.AppendInterval (0.5f)
			.Append (_container.transform.DORotate(new Vector3(0, 0, RotationCap), 0.4f).SetEase (Ease.OutQuad))
			.Append (_container.transform.DORotate(new Vector3(0, 0, -RotationCap / 3), 0.3f).SetEase (Ease.InOutQuad))
			.Append (_container.transform.DORotate(new Vector3(0, 0, RotationCap / 6), 0.3f).SetEase (Ease.InOutQuad))
			.Append (_container.transform.DORotate(new Vector3(0, 0, -RotationCap / 9), 0.3f).SetEase (Ease.InOutQuad))
			.Append (_container.transform.DORotate(new Vector3(0, 0, 0), 0.3f).SetEase (Ease.OutBack));
			sequence.Play ();

			startLightbulbSeqeunce ();

			// The coroutine ends only when the swing finishes; the bulbs keep looping afterwards.
			yield return sequence.WaitForCompletion ();
		}

		private void startLightbulbSeqeunce()
		{
			// Stagger step is (0.6 + 0.1) / 3.5 = 0.2 seconds, and delay is 0.3 + 0.2 × (i % 3.5):
			// bulb 0 waits 0.3, bulb 3 waits 0.9, bulb 4 waits 0.4 and bulb 7 wraps to 0.3.
			float totalNumberOfBulbs = 3.5f;

			float fadeInTime = 0.1f;
			float onTime = 0.2f;
			float fadeOutTime = 0.3f;
			float offTime = 0.1f;

			float cycleTime = fadeInTime + onTime + fadeOutTime;

			float startDelay = 0.3f;

			int i = 0;
			foreach(Image glow in _lightbulbGlows)
			{	
				// Hides each glow instantly before its delay starts.
				glow.DOFade (0f, 0f);
				var sequence = DOTween.Sequence();

				sequence
					.AppendInterval(startDelay + (cycleTime + offTime)/totalNumberOfBulbs*(i % totalNumberOfBulbs))
					.OnComplete 
					(
						() => 
						{
							var sequence2 = DOTween.Sequence();

							// Each cycle fades in to 0.8 alpha over 0.1 s, holds 0.2 s, fades out
							// over 0.3 s and stays dark 0.1 s; SetLoops(-1) repeats it until
							// killed.
							sequence2.Append(glow.DOFade(0.8f, fadeInTime))
								.AppendInterval(onTime)
								.Append(glow.DOFade(0f, fadeOutTime))
								.AppendInterval(offTime)
								.SetLoops(-1);

							// Only the looping sequences are recorded, and only once their start
							// delay has passed.
							_activeSequences.Add(sequence2);
						 }
					);
				i++;
			}

		}

		/// <summary>
		/// Kills every recorded loop and empties the list, so the next showing starts fresh.
		/// </summary>
		private void stopLightbulbSeqeunce()
		{
			foreach (Sequence s in _activeSequences)
			{
				if (s != null)
				{
					s.Kill ();
				}
			}
			_activeSequences.Clear ();
		}

		public override IEnumerator AnimateOut(CatCafe.UIControllers.ModalDialogueController modalDialogueController)
		{
			_container.transform.DOLocalMove (new Vector3 (OffScreenPosition, 490, 0), 0.5f, false);
			_levelPole.transform.DOLocalMove (new Vector3 (OffScreenPosition, 480, 0), 0.5f, false);
			_container.transform.DORotate (new Vector3 (0, 0, RotationCap), 0.25f).SetEase (Ease.OutQuad);

			// Matches the 0.5 second slide-out, so the bulbs stop and the panel hides only after
			// it leaves the screen.
			yield return new WaitForSeconds (0.5f);

			stopLightbulbSeqeunce ();

			gameObject.SetActive (false);
		}

		public override void SetModalDialogueFields(ModalDialogueBase modalDialogue)
		{
			var levelUpModal = modalDialogue as LevelUpModalBase;

			// The level number is appended after the key is set, so it follows whatever text the
			// key update leaves.
			_localizedLevel.SetKeyAndUpdate("LEVEL");

			_level.text += " " + levelUpModal.Level;

			_rewardDescription1.text = levelUpModal.RewardDescription1;
			_rewardSprite1.sprite = levelUpModal.RewardSprite1;

			_rewardDescription2.text = levelUpModal.RewardDescription2;
			_rewardSprite2.sprite = levelUpModal.RewardSprite2;

			_rewardDescription3.text = levelUpModal.RewardDescription3;
			_rewardSprite3.sprite = levelUpModal.RewardSprite3;

			// The deny button shows only when the dialogue allows denying.
			_denyButton.SetActive (modalDialogue.CanDeny);
		}

	}

}
