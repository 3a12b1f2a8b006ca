/*
 * Plays the animated reward sequence for a newly earned delivery. A heart grows, slides and bursts
 * into a basket card whose sprite, label and colour match the delivery's rarity. The card then
 * shrinks away and spawns an XP collectible. WaitToPlayDeliveryFeedback defers PlayFeedback until
 * no item-selection scroll view is open. The UI pieces are found by child name in Awake and the
 * managers arrive through Zenject injection, so both must be in place before PlayFeedback runs.
 */
using UnityEngine;
using System.Collections;
using Runaway.Extensions;
using DG.Tweening;
using UnityEngine.UI;
using CatCafe.Localization;
using CatCafe.Managers;
using Zenject;
using CatCafe.Enums;

public class DeliveryFeedback : MonoBehaviour
{
	private Image _heartImage;
	private Image _basketImage;
	private Image _basketSprite;
	private Text _rarityText;
	private Text _titleText;
	private ParticleSystem _dustParticles;

	private CurrencyFeedbackManager _currencyManager;
	private ItemSelectionScrollViewManager _itemSelectionScrollViewManager;

	private AudioManager _audioManager;
	private DeliveryManager _deliveryManager;
	private ResourceManager _resourceManager;
	private CollectibleManager _collectibleManager;



	private LocalizedText _localizedBasketRarity;

	/// <summary>
	/// Cleared by the final callbacks of PlayFeedback; nothing in this class sets it to true.
	/// </summary>
	public bool RunningFeedback;

	/// <summary>
	/// Called by the Zenject container to supply the managers that PlayFeedback and WaitRoutine
	/// use.
	/// </summary>
	[Inject]
	public void Initialise(ItemSelectionScrollViewManager itemSelectionScrollViewManager, CurrencyFeedbackManager currentyManager, AudioManager audioManager, DeliveryManager deliveryManager, ResourceManager resourceManager, CollectibleManager collectibleManager)
	{
		_itemSelectionScrollViewManager = itemSelectionScrollViewManager;
		_currencyManager = currentyManager;
		_audioManager = audioManager;
		_deliveryManager = deliveryManager;
		_resourceManager = resourceManager;
		_collectibleManager = collectibleManager;
	}

	private void Awake()
	{
		// Resolves the animated pieces by child name or slash-separated path under this object, so
		// these strings must match the prefab hierarchy.
		_heartImage = transform.SearchForNamedChild<Image>("Heart", false);
		_basketImage = transform.SearchForNamedChild<Image>("BasketCard", false);
		_basketSprite = transform.SearchForNamedChild<Image>("BasketCard/Basket", false);
        _rarityText = transform.SearchForNamedChild<Text>("BasketCard/RarityText", false);
        // Taken from the rarity text's own object, so SetKeyAndUpdate calls in PlayFeedback
        // rewrite that label.
        _localizedBasketRarity = _rarityText.GetComponent<LocalizedText>();
		_dustParticles = transform.SearchForNamedChild<ParticleSystem>("DustParticles", false);
        _titleText = transform.SearchForNamedChild<Text>("TitleText", false);
	}

	public void PlayFeedback()
	{
		// Resets the heart from any previous run to unit scale, no rotation, start position (-44,
		// -670), active and fully opaque, because the previous sequence left it scaled to 6 and
		// faded out.
		_heartImage.transform.localScale = Vector3.one;
		_heartImage.transform.eulerAngles = Vector3.zero;
        _heartImage.transform.localPosition = new Vector3(-44.0f, -670.0f, 0.0f);
		_heartImage.gameObject.SetActive(true);
		_heartImage.color = Color.white;

		// Defaults to the common basket, so a missing last delivery or a rarity outside 1 to 5
		// still shows the basic card.
		_basketSprite.sprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.DeliveryBasketCommon);;
        _localizedBasketRarity.SetKeyAndUpdate("DELIVERY_BASKET_BASIC");
        _rarityText.color = ColourReference.GetColour(ColourEnum.BrownColourText);

        if(_deliveryManager.LastEarnedDelivery != null)
        {
            // Rarity 1 to 5 selects common, uncommon, rare, epic or legendary basket art with a
            // matching label key and text colour; for example, rarity 3 gives DeliveryBasketRare,
            // DELIVERY_BASKET_GREAT and RareRarity.
            switch(_deliveryManager.LastEarnedDelivery.DeliveryItemData.Rarity)
            {
                case(1):
                {
                    _basketSprite.sprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.DeliveryBasketCommon);;
			        _localizedBasketRarity.SetKeyAndUpdate("DELIVERY_BASKET_BASIC");
                    _rarityText.color = ColourReference.GetColour(ColourEnum.BrownColourText);
                    break;
                }
                case(2):
                {
                    _basketSprite.sprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.DeliveryBasketUncommon);
			        _localizedBasketRarity.SetKeyAndUpdate("DELIVERY_BASKET_GOOD");
                    _rarityText.color = ColourReference.GetColour(ColourEnum.UncommonRarity);
                    break;
                }
                case(3):
                {
                    _basketSprite.sprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.DeliveryBasketRare);
			        _localizedBasketRarity.SetKeyAndUpdate("DELIVERY_BASKET_GREAT");
                    _rarityText.color = ColourReference.GetColour(ColourEnum.RareRarity);
                    break;
                }
                case(4):
                {
                    _basketSprite.sprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.DeliveryBasketEpic);
			        _localizedBasketRarity.SetKeyAndUpdate("DELIVERY_BASKET_HUGE");
                    _rarityText.color = ColourReference.GetColour(ColourEnum.EpicRarity);
                    break;
                }
                case(5):
                {
                    _basketSprite.sprite = _resourceManager.GetSpriteFromEnum(IconSpriteType.DeliveryBasketLegendary);
			        _localizedBasketRarity.SetKeyAndUpdate("DELIVERY_BASKET_AMAZING");
                    _rarityText.color = ColourReference.GetColour(ColourEnum.LegendaryRarity);
                    break;
                }
            }
        }

		// The card starts at 0.6 scale at the centre and is popped to full size by the sequence;
		// it stays hidden until the callback that follows the heart's growth.
		_basketImage.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
        _basketImage.transform.localPosition = new Vector3 (0.0f, 0.0f, 0.0f);

		// A zero-duration fade sets the title's alpha to 0 at once, so it can fade in together
		// with the card.
		_titleText.DOFade(0.0f, 0.0f);
		_titleText.gameObject.SetActive(true);

		// Appended steps run one after another, and each Join runs alongside the step appended
		// just before it. The heart grows for 0.5 s, pauses for 0.05 s, moves for 0.75 s and grows
		// to 4x for 0.5 s. The card therefore appears at 1.8 s, pops until 2.2 s, holds until 3.2
		// s and is gone by 3.7 s.
		Sequence mySequence = DOTween.Sequence();

		mySequence.Append(_heartImage.transform.DOScale(new Vector3(2.0f, 2.0f, 2.0f), 0.5f).SetEase(Ease.OutBack));
		mySequence.AppendInterval(0.05f);
		mySequence.Append(_heartImage.transform.DOLocalMove(new Vector3(_heartImage.transform.position.x + 0.38f, 0.0f, 0.0f), 0.75f).SetEase(Ease.OutQuart));
		mySequence.Append(_heartImage.transform.DOScale(new Vector3(4.0f, 4.0f, 4.0f), 0.5f).SetEase(Ease.InQuart));

		// Fires when the heart reaches 4x: it plays the collection sound, bursts the dust and
		// reveals the card just before the card scales up.
		mySequence.AppendCallback(delegate()
		{
			_audioManager.PlaySFX(AudioEvent.DeliveryCardCollection);
			_dustParticles.Play();
			_basketImage.gameObject.SetActive(true);
		});
			
		mySequence.Append(_basketImage.transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.4f).SetEase(Ease.OutBack));
		// These joined tweens start with the card pop. The heart keeps growing to 6x over 0.4 s
		// while fading out over 0.2 s, and the title fades in over 0.2 s.
		mySequence.Join(_heartImage.transform.DOScale(new Vector3(6.0f, 6.0f, 6.0f), 0.4f).SetEase(Ease.OutQuint));
		mySequence.Join(_heartImage.DOFade(0.0f, 0.2f).SetEase(Ease.OutQuint));	
		mySequence.Join(_titleText.DOFade(1.0f, 0.2f).SetEase(Ease.InQuint));
		mySequence.AppendInterval(1.0f);

		mySequence.AppendCallback(delegate()
		{
			_audioManager.PlaySFX(AudioEvent.NextDeliveryItem);
		});

		// The card shrinks to zero while dropping to local (0, -550), and the title fades out; all
		// three start together.
		mySequence.Append(_basketImage.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack));
		mySequence.Join(_basketImage.transform.DOLocalMove(new Vector3 (0.0f, -550.0f, 0.0f), 0.5f).SetEase(Ease.InBack));
		mySequence.Join(_titleText.DOFade(0.0f, 0.25f).SetEase(Ease.OutQuint));

		// Runs after the shrink finishes. The currency manager's delegate is invoked directly;
		// CurrencyFeedbackManager adds an empty handler at injection, so it is non-null unless
		// replaced.
		mySequence.AppendCallback(delegate()
		{ 
			_basketImage.gameObject.SetActive(false);
			_titleText.gameObject.SetActive(false);			
			_currencyManager.OnNewDeliveryFeedbackComplete();
			RunningFeedback = false;
		});
        
        // The XP amount comes from the last earned delivery. The collectible spawns at the card's
        // world position at that moment, which is after the move to (0, -550).
        mySequence.AppendCallback(delegate()
		{ 
			_collectibleManager.CreateCollectible(Currency.XP, _deliveryManager.LastEarnedDelivery.DeliveryItemData.XP, _basketImage.transform.position, true);
		});


	}

	/// <summary>
	/// The coroutine runs on this MonoBehaviour, so it stops if the GameObject is deactivated or
	/// destroyed before the scroll views close.
	/// </summary>
	public void WaitToPlayDeliveryFeedback()
	{
		StartCoroutine(WaitRoutine());
	}

	/// <summary>
	/// Yielding 0 waits a single frame, so the open check repeats every frame; if no scroll view is
	/// open, the feedback plays in the frame the coroutine starts.
	/// </summary>
	private IEnumerator WaitRoutine()
	{
		while(_itemSelectionScrollViewManager.IsItemSelectionScrollviewOpen())
		{
			yield return 0;
		}
		
		PlayFeedback();
	}
}
