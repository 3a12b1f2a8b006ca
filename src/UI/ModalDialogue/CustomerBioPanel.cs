/*
 * Drives a modal that shows one customer's bio with name, age, occupation and a live portrait. It
 * shows either one desired cat trait or, on VIP panels, unlockable paragraphs and four trait
 * slots. Zenject calls Initialize, which caches managers and looks up every child widget once, so
 * SetModalDialogueFields, which fills those widgets from a CustomerBioBase, must come after
 * injection. Start and AnimateIn copy the customer's skin onto a dummy skeleton whose camera
 * renders into a new render texture shown as the portrait. AnimateOut shrinks the window, frees
 * that texture and deactivates the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CatCafe.Animators;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Localization;
using CatCafe.Managers;
using CatCafe.UI;
using CatCafe.UI.CustomerBio;
using CatCafe.UI.UIButton;
using CatCafe.UIControllers;
using DG.Tweening;
using Runaway.Extensions;
using Spine.Unity.Modules.AttachmentTools;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.ModalDialogue
{
    public class CustomerBioPanel : ModalDialoguePanel
	{
		/// <summary>
		/// Read by GetReferencesInternal during injection, so it must already hold its value by
		/// then, because the VIP and plain layouts look up different children.
		/// </summary>
		public bool IsVIPPanel;
		public CustomerInstance CustomerInstance;
		private Text _customerName;
		private Text _occupation;
		private Text _traitPreference;
		private LocalizedText _localizedTraitPreference;
		private Image _traitImage;
		private Camera _camera;
		private RawImage _profile;
		private Spine.Unity.SkeletonAnimation _dummyCustomer;
		private DragHint _dragHint;
		private Transform _window;

		private bool _vipIsMaxed;

		private Transform _largeDescription;
		private Transform _paragraphs;
		private Text[] _descriptions;
		private Image[] _bulletPoints;
		private LocalizedText[] _localizedDescriptions;
		private RectTransform _unlockPromptRoot;
		private Text[] _preferences;
		private LocalizedText[] _localizedPreferences;
		private Image[] _traitImages;
		private Text _aboutText;
		private Image _ribbon;

		private WorldManager _worldManager;
		private LocalizationManager _localizationManager;
		private StatisticsManager _statsManager;
		private ResourceManager _resourceManager;
		private CustomerManager _customerManager;
		private ModalDialogueManager _modalDialogueManager;

		private RenderTexture _rt;

		[Inject]
		void Initialize(WorldManager worldManager, DragHint dragHint,
			LocalizationManager localizationManager, StatisticsManager statsManager,
			ResourceManager resourceManager, CustomerManager customerManager,
			ModalDialogueManager modalDialogueManager, BackButtonManager backButtonManager)
		{
			_worldManager = worldManager;
			_dragHint = dragHint;
			_localizationManager = localizationManager;
			_statsManager = statsManager;
			_resourceManager = resourceManager;
			_customerManager = customerManager;
			_modalDialogueManager = modalDialogueManager;
			// References must be looked up before any other member touches the widgets. Every
			// later method dereferences them without null checks.
			GetReferencesInternal();
			InitialiseBackButton(backButtonManager, "CustomerBio", 400);
		}

		private void Start()
		{
			SetCustomerSkin();
			SetupRenderTexture();
			if (IsVIPPanel)
			{
				StartCoroutine(WaitUpdateUnlockPrompt());
			}
		}

		private void GetReferencesInternal()
		{
			// Children are found by fixed path names, so renaming a child in the hierarchy breaks
			// these lookups.
			_window = transform.SearchForNamedChild<Transform>("Container/Window");
			Transform body = _window.SearchForNamedChild("Body");

			_customerName = body.SearchForNamedChild<Text>("NameValue");
			_occupation = body.SearchForNamedChild<Text>("Occupation");

			_camera = transform.SearchForNamedChild<Camera>("Container/Camera");
			_profile = _window.SearchForNamedChild<RawImage>("Mask/Profile");
			_dummyCustomer = transform.SearchForNamedChild<Spine.Unity.SkeletonAnimation>("Container/DummyCustomer");
			_dismissButton = _window.SearchForNamedChild<CustomButton>("FakeCloseButton");
			_dismissButton.RegisterEvent(HandleCloseDialogue);

			if (IsVIPPanel)
			{
				_largeDescription = _window.SearchForNamedChild("LargeDescription");
				_paragraphs = _largeDescription.SearchForNamedChild("Paragraphs");
				// These lookups run once and, with Unity's default, skip objects that are inactive
				// at this moment. The arrays are indexed in parallel by paragraph number, so
				// counts and hierarchy order must line up.
				_bulletPoints = _paragraphs.GetComponentsInChildren<Image>();
				_descriptions = _paragraphs.GetComponentsInChildren<Text>();
				_localizedDescriptions = _paragraphs.GetComponentsInChildren<LocalizedText>();

				Transform preferences = body.SearchForNamedChild("VIPPass/Preferences");
				// Text, LocalizedText and Image arrays are likewise indexed in parallel by trait
				// slot. The fill loop uses slots 0 to 3, so each array needs at least four
				// entries.
				_preferences = preferences.GetComponentsInChildren<Text>();
				_localizedPreferences = preferences.GetComponentsInChildren<LocalizedText>();
				_traitImages = preferences.GetComponentsInChildren<Image>();

				_unlockPromptRoot = _largeDescription.SearchForNamedChild<RectTransform>("UnlockPrompt");
				_aboutText = _largeDescription.SearchForNamedChild<Text>("About");
				_ribbon = _window.SearchForNamedChild<Image>("Ribbon");
			}
			else
			{
				_traitPreference = body.SearchForNamedChild<Text>("PreferenceValue");
				_localizedTraitPreference = _traitPreference.GetComponent<LocalizedText>();
				_traitImage = body.SearchForNamedChild<Image>("TraitImage");
			}


			AnimationSpeed = 5f;
		}

        public override void SetModalDialogueFields(ModalDialogueBase modalDialogue)
        {
            _animationDuration = modalDialogue.AnimationDuration;
			// The argument must be a CustomerBioBase, otherwise the cast yields null and the next
			// line throws.
			CustomerInstance = (modalDialogue as CustomerBioBase).CustomerInstance;
			int age = int.Parse((modalDialogue as CustomerBioBase).Age);
			// For example, Age "34" gives "Name, 34", while "0" gives "Name " with a trailing
			// space. A non-numeric Age makes int.Parse throw.
			string ageText = age > 0 ? ", " + age : " ";
			_customerName.text = _customerManager.GetCustomerName(CustomerInstance) + ageText;
			_occupation.text = _customerManager.GetDisplayableCustomerOccupation(CustomerInstance);
			_occupation.color = ColourReference.GetColour(ColourEnum.BrownColourText);

        	_denyButton.SetActive(modalDialogue.CanDeny);

			// Reset on every fill so an earlier VIP state does not carry over to this customer.
			_vipIsMaxed = false;

			if (IsVIPPanel)
			{
				// A VIP panel requires a VIPCustomerInstance. Any other instance gives null here
				// and later lines throw.
				var vipCustomerInstance = CustomerInstance as VIPCustomerInstance;
				_ribbon.enabled = false;

				//big descriptios
				var customerName = _customerManager.GetCustomerName(CustomerInstance);
				var title = _localizationManager.GetString("VIP_LARGE_DESCRIPTION_TITLE");

				_occupation.text = _localizationManager.GetString(_customerManager.GetCustomerOccupation(vipCustomerInstance));
				// The localized title is used as a format string, with the customer name as its
				// only argument.
				_aboutText.text = String.Format(title, customerName);
				var pink = ColourReference.GetColour(ColourEnum.PinkColourText);
				for (int i = 0; i < _descriptions.Length; i++)
				{
					// Paragraphs below the unlocked count are shown in pink, and the rest are
					// hidden and blanked. For example, with 2 unlocked and 4 slots, slots 0 and 1
					// show and slots 2 and 3 hide.
					if (i < vipCustomerInstance.NoParagraphsUnlocked)
					{
						_descriptions[i].transform.parent.gameObject.SetActive(true);
						_localizedDescriptions[i].SetKeyAndUpdate((modalDialogue as CustomerBioBase).VIPDescriptions[i]);
						_descriptions[i].color = pink;
						_bulletPoints[i].GetComponent<Image>().enabled = true;
					}
					else
					{
						_descriptions[i].transform.parent.gameObject.SetActive(false);
						_descriptions[i].text = "";
						_bulletPoints[i].GetComponent<Image>().enabled = false;
					}
				}

				//preferences
				if (vipCustomerInstance.NoFieldsRevealed < vipCustomerInstance.UnlockedTraits.Length)
				{
					// This writes back into the customer instance. For example, 3 unlocked traits
					// with 1 revealed becomes 2 revealed, so the last unlocked trait still stays
					// hidden. A revealed count already at or above the trait count is left
					// unchanged.
					vipCustomerInstance.NoFieldsRevealed = vipCustomerInstance.UnlockedTraits.Length - 1;
				}

				for (int i = 0; i < 4; i++)
				{
					int noOfTraits = i + 1;
					// A slot shows only when its number is within both counts. For example, with 3
					// traits and 2 revealed, slots 0 and 1 show, and slots 2 and 3 get question
					// marks and the help icon.
					if (noOfTraits <= vipCustomerInstance.UnlockedTraits.Length &&
					    noOfTraits <= vipCustomerInstance.NoFieldsRevealed)
					{
						ShowCatTrait(i);
					}
					else
					{
						_preferences[i].text = "? ? ?";
						_traitImages[i].sprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.IconHelp);
					}
				}

				// Only exactly 4 unlocked paragraphs counts as maxed, which hides the unlock
				// prompt and shows the ribbon.
				if (vipCustomerInstance.NoParagraphsUnlocked == 4)
				{
					_vipIsMaxed = true;
					_unlockPromptRoot.gameObject.SetActive(false);
					_ribbon.enabled = true;
				}
				else
				{
					_unlockPromptRoot.gameObject.SetActive(true);
				}
			}
			else
			{
				// Plain customers show only the first desired trait, so that list must not be
				// empty.
				string key = _resourceManager.GetLocalizationKeyFromCatTrait(_customerManager.GetDesiredTraitsForCustomer(CustomerInstance)[0]);
				_resourceManager.GetSpriteFromCatTraitIntoImage(_customerManager.GetDesiredTraitsForCustomer(CustomerInstance)[0], _traitImage);
				_localizedTraitPreference.SetKeyAndUpdate(key);
			}
		}

		//Adjusts the position of the content so it appears under the last field.
		IEnumerator WaitUpdateUnlockPrompt()
		{
			// Reads _vipIsMaxed, so it must run after SetModalDialogueFields. WaitForSeconds uses
			// scaled time, so the delay stalls while the time scale is zero.
			if (!_vipIsMaxed)
			{
				_unlockPromptRoot.gameObject.SetActive(false);
				yield return new WaitForSeconds(0.2f);
				_unlockPromptRoot.gameObject.SetActive(true);
				var content = _paragraphs.GetComponent<RectTransform>();
				var padding = 25;
				// The prompt is pushed down by the paragraph block's height plus 25. For example,
				// a height of 300 sets offsetMax.y to -325.
				var paddingNeeded = -content.rect.height - padding;
				_unlockPromptRoot.offsetMax = new Vector2(_unlockPromptRoot.offsetMax.x, paddingNeeded);
			}
		}

		private void SetCustomerSkin()
		{
			// The live customer's animator must be a CustomerAnimator, or the cast yields null and
			// this throws. A cloned skin is set on the dummy.
			var skin = (CustomerInstance.Behaviour.AI.Animator as CustomerAnimator).SkeletonAnimation.skeleton.GetClonedSkin("customersSkin");
			_dummyCustomer.skeleton.SetSkin(skin);
			// Resetting slots to the setup pose lets the new skin's attachments show, and
			// Update(0f) applies them without advancing the animation.
			_dummyCustomer.skeleton.SetSlotsToSetupPose();
			_dummyCustomer.Update(0f);
		}

		private void SetupRenderTexture()
		{
			// Any earlier texture is released first, because Start and AnimateIn both call this
			// and would otherwise leave a texture behind on each call.
			ReleaseRenderTexture();
			// A 256 by 256 ARGB32 texture with a 16-bit depth buffer. The camera draws into it and
			// the RawImage displays it.
			_rt = new RenderTexture(256, 256, 16, RenderTextureFormat.ARGB32);
			_rt.Create();
			_camera.targetTexture = _rt;
			_profile.texture = _rt;
		}

		private void ReleaseRenderTexture()
		{
			if (_rt != null)
			{
				_rt.Release();
				Destroy(_rt);
			}
		}

		public override IEnumerator AnimateIn()
        {
			Dictionary<string, string> properties = new Dictionary<string, string>();
			// The name text includes the age suffix written in SetModalDialogueFields.
			properties.Add("CustomerName", _customerName.text);
			_statsManager.SendEvent(TrackedEvent.BioOpened, properties);
			SetCustomerSkin();
			SetupRenderTexture();
			_audioManager.PlaySFX(SoundEventIn);
			_dragHint.SetWidgetActive(false);
			// The window grows from one tenth to full size over _animationDuration with an
			// overshooting ease.
			_window.gameObject.transform.localScale = new Vector3(0.1f, 0.1f);
			Sequence sequence = DOTween.Sequence();
			sequence.Append(_window.gameObject.transform.DOScale(1f, _animationDuration).SetEase(Ease.OutBack));
			sequence.SetEase(Ease.InOutSine);

			if (IsVIPPanel)
			{
				StartCoroutine(WaitUpdateUnlockPrompt());
			}
			// Waits one frame before announcing the open panel, without waiting for the scale
			// tween to finish.
			yield return 0;
			_modalDialogueManager.OnCustomerBioPanelOpened.Invoke(this);
		}

		public override IEnumerator AnimateOut(ModalDialogueController modalDialogueController)
        {
        	_audioManager.PlaySFX(SoundEventOut);
        	Sequence sequence = DOTween.Sequence();
			sequence.Append(_window.gameObject.transform.DOScale(0f, _animationDuration).SetEase(Ease.InBack));

			sequence.OnComplete(() =>
			{
				// The texture is detached from the camera and the image before it is released, and
				// the object is only deactivated, not destroyed.
				_dummyCustomer.skeleton.Skin = null;
				_camera.targetTexture = null;
				_profile.texture = null;
				ReleaseRenderTexture();
				gameObject.SetActive(false);
			});
			sequence.SetEase(Ease.InOutSine);

			// Showing the panel always hides the drag hint, but closing brings it back only while
			// the world reports zero interactions.
			if (_worldManager.GetTotalInteractionCount() == 0)
			{
				_dragHint.SetWidgetActive(true);
			}
			yield return 0;
        }

		/// <summary>
		/// Needs a VIP panel, because the ribbon and arrays exist only there, and fieldIndex must
		/// be valid in the description, preference and trait image arrays. Timeline: fade out from
		/// 0 to 0.7 s, trait set at 1.2 s, trait fades in until 1.9 s and the description until 2.6
		/// s.
		/// </summary>
		public void FadeInFields(int fieldIndex)
		{
			Sequence sequence = DOTween.Sequence();

			//Starts everything invisible
			sequence.Append(_descriptions[fieldIndex].DOFade(0f, 0f).SetEase(Ease.OutSine));
			sequence.Join(_preferences[fieldIndex].DOFade(0f, 0.7f).SetEase(Ease.OutSine));
			sequence.Join(_traitImages[fieldIndex].DOFade(0f, 0.7f).SetEase(Ease.OutSine));
			sequence.Join(_ribbon.DOFade(0f, 0f));

			sequence.AppendInterval(0.5f);
			sequence.AppendCallback(() =>
			{
				// The trait content is swapped in while the slot is fully transparent.
				ShowCatTrait(fieldIndex);
			});

			//Fades in title + text
			sequence.Append(_preferences[fieldIndex].DOFade(1f, 0.7f).SetEase(Ease.InSine));
			sequence.Join(_traitImages[fieldIndex].DOFade(1f, 0.7f).SetEase(Ease.InSine));
			sequence.Append(_descriptions[fieldIndex].DOFade(1f, 0.7f).SetEase(Ease.InSine));

			//shows ribbon
			if (fieldIndex == _traitImages.Length - 1)
			{
				// Runs outside the sequence, so the ribbon jumps to scale 5 at once. The sequence
				// then makes it opaque and shrinks it to 0.8 over 0.5 s, ending near 3.1 s.
				_ribbon.transform.DOScale(5f, 0f);
				sequence.Append(_ribbon.DOFade(1f, 0f));
				sequence.Append(_ribbon.transform.DOScale(0.8f, 0.5f).SetEase(Ease.OutBack));
				// A separate sequence plays the success sound at 2.8 s, independent of the main
				// sequence's timing.
				Sequence sequence2 = DOTween.Sequence();
				sequence2.AppendInterval(2.8f);
				sequence2.AppendCallback(() =>
				{
					_audioManager.PlaySFX(AudioEvent.GoalSuccess);
				});
			}
		}

		private void ShowCatTrait(int i)
		{
			var vipCustomerInstance = CustomerInstance as VIPCustomerInstance;
			// Skips non-VIP instances and slots beyond the image array. UnlockedTraits is not
			// bounds-checked, so callers must keep i below its length.
			if (vipCustomerInstance != null && i < _traitImages.Length)
			{
				_preferences[i].enabled = true;
				_traitImages[i].enabled = true;
				var trait = vipCustomerInstance.UnlockedTraits[i];
				var key = _resourceManager.GetLocalizationKeyFromCatTrait(trait);
				_localizedPreferences[i].SetKeyAndUpdate(key);
				_resourceManager.GetSpriteFromCatTraitIntoImage(trait, _traitImages[i]);
			}
		}
	}
}
