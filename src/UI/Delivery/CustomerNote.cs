/*
 * A popup note for a collected delivery item. It shows a polaroid of the cat with its customer,
 * the time taken and a heart reward, then spawns a heart collectible and destroys itself. The
 * factory copies the item's data into the note, and injection gathers the managers and child
 * references. SetupNote then either loads a static cat portrait (low graphics mode) or builds a
 * Spine customer skin from parts and renders cat and customer once into a texture. Either path
 * sets FinishedLoading, which the collection and polaroid animations check before showing the
 * final picture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CatCafe.Behaviours;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.Panel;
using DG.Tweening;
using Runaway.Extensions;
using Spine;
using Spine.Unity;
using Spine.Unity.Modules.AttachmentTools;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.Delivery
{
	public class CustomerNote : UIBehaviour
	{
		/// <summary>
		/// Create calls base.Create first, so injection and GetReferences have already run. It then
		/// fills the private data fields that SetTexts and the skin coroutines read later. The cat
		/// is resolved through WorldManager from the item's CatID.
		/// </summary>
		public class Factory : Zenject.Factory<CustomerNote>
		{
			private WorldManager _worldManager;

			[Inject]
			public void Initialise(WorldManager worldManager)
			{
				_worldManager = worldManager;
			}

			public CustomerNote Create(CollectibleInstance collectableInstance)
			{
				CustomerNote customerNote = base.Create();

				customerNote._customerComponents = collectableInstance.CustomerComponents;
				customerNote._catInstance = _worldManager.GetCatForItemID(collectableInstance.CatID);
				customerNote._customerName = collectableInstance.CustomerName;
				customerNote.amountToReward = collectableInstance.CurrencyAmount;
				customerNote.noteBehaviour = (collectableInstance.Behaviour as CollectibleBehaviour);
				customerNote._timeTaken = collectableInstance._timeTaken;
				customerNote.ShouldDisplayBonusRibbon = collectableInstance.ShouldDisplayBonusRibbon;
				return customerNote;
			}
		}

		public string CustomerCelebrationAnimation = "Idle";

		public string CatCelebrationAnimation = "Idle";

		public float HeartSpeed = 5f;

		public float BounceSpeed = 5f;

		private Transform _contents;

		private Transform _catAndCustomerRoot;

		private GameObject _panelBG;

		private Text _thankYouText;

		private Transform _polaroid;

		private Transform _infoArea;

		private Transform _rewardArea;

		private SkeletonAnimation _customerAnimation;

		private SkeletonAnimation _catAnimation;

		private Camera _catAndCustomerCam;

		/// <summary>
		/// Name of the Spine skin whose attachments SetCustomerSkin clones and re-textures with the
		/// loaded customer part sprites.
		/// </summary>
		[SpineSkin("", "", true, false)]
		private readonly string _templateAttachmentSkin = "1";

		private Image _bonusRibbon;

		private Image _staticImage;

		/// <summary>
		/// Created in SetRenderTexturesOnCameras and released by SetSkins 0.1 s after its pixels
		/// have been copied into a Texture2D.
		/// </summary>
		private RenderTexture catRT;

		private RawImage _rawImage;

		private Image _flashImage;

		private Image _movingHeartImage;

		private Text _cuddleTimeText;

		private Text _rewardText;

		private Text _timerText;

		private Text _amountText;

		private Text _polaroidFooterText;

		private List<CustomerComponentInstance> _customerComponents;

		private string _customerName;

		private CatInstance _catInstance;

		public CollectibleBehaviour noteBehaviour;

		public bool ShouldDisplayBonusRibbon;

		public bool CustomerSkinLoaded;

		private float amountToReward;

		private TimeSpan _timeTaken;

		private WorldManager _worldManager;

		private DataManager _dataManger;

		private PartLookupManager _partLookupManager;

		private AudioManager _audioManager;

		private MenuBarPanel _menuPanel;

		private LocalizationManager _localizationManager;

		private CollectibleManager _collectibleManager;

		private ResourceManager _resourceManager;

		private SnapshotModeUIController _snapshotModeManager;

		/// <summary>
		/// Set only by SetStaticImage; RunPolaroidAnimation uses it to pick whether StaticImage or
		/// RawImage fades in.
		/// </summary>
		private bool _staticPortraitLoaded;

		private Material _sourceMaterial;

		private Skin _customSkin;

		/// <summary>
		/// Bundle IDs of customer part loads still pending. SetCustomerSkin adds one entry per
		/// request and OnCustomerPartLoaded removes one per callback, so the wait loop ends when
		/// every request has answered.
		/// </summary>
		private List<string> _loadingAssets = new List<string>();

		/// <summary>
		/// Set true by SetStaticImage or at the end of SetCustomerSkin. DoCollectionAnimation falls
		/// back to the static portrait while it is false, and the polaroid flash waits on it.
		/// </summary>
		public bool FinishedLoading;

		/// <summary>
		/// True once Start finds LowGraphicsMode; Update then stops moving the cat and customer
		/// root.
		/// </summary>
		private bool _useLowGraphicsLoading;

		/// <summary>
		/// Subscribes to the snapshot events, which OnDestroy unsubscribes. GetReferences runs
		/// here, so child references exist before the factory returns and before Start.
		/// </summary>
		[Inject]
		private void Initialise(WorldManager worldManager, DataManager dataManager, PartLookupManager partLookupManager, InventoryManager inventoryManager, AudioManager audioManager, MenuBarPanel menuPanel, LocalizationManager localizationManager, CollectibleManager collectibleManager, CustomerManager customerManager, WorldBounds worldBounds, ResourceManager resourceManager, SnapshotModeUIController snapshotModeManager)
		{
			_worldManager = worldManager;
			_dataManger = dataManager;
			_partLookupManager = partLookupManager;
			_audioManager = audioManager;
			_menuPanel = menuPanel;
			_localizationManager = localizationManager;
			_collectibleManager = collectibleManager;
			_resourceManager = resourceManager;
			_snapshotModeManager = snapshotModeManager;
			_snapshotModeManager.OnSnapshotReady += HandleSnapshotReady;
			_snapshotModeManager.OnSnapshotComplete += HandleSnapshotComplete;
			GetReferences();
		}

		/// <summary>
		/// List.Remove drops only the first matching ID, so two requests with the same bundle ID
		/// need two callbacks before the list empties.
		/// </summary>
		private void OnCustomerPartLoaded(string loadedAssetID)
		{
			_loadingAssets.Remove(loadedAssetID);
		}

		/// <summary>
		/// Order matters: _contents is found first and most other lookups search beneath it.
		/// _amountText sits under the moving heart, and _timerText under the Timer child of the
		/// info area.
		/// </summary>
		private void GetReferences()
		{
			_contents = base.transform.SearchForNamedChild("Contents");
			_panelBG = _contents.SearchForNamedChild("PanelBG").gameObject;
			_thankYouText = _contents.SearchForNamedChild<Text>("ThankYou");
			_polaroid = _contents.SearchForNamedChild("Polaroid");
			_infoArea = _contents.SearchForNamedChild("InfoArea");
			_rewardArea = _contents.SearchForNamedChild("RewardArea");
			_rawImage = _polaroid.SearchForNamedChild<RawImage>("PolaroidInner/RawImage");
			_flashImage = _polaroid.SearchForNamedChild<Image>("PolaroidInner/FlashImage");
			_staticImage = _polaroid.SearchForNamedChild<Image>("PolaroidInner/StaticImage");
			_movingHeartImage = _rewardArea.SearchForNamedChild<Image>("MovingHeart");
			_amountText = _movingHeartImage.transform.SearchForNamedChild<Text>("AmountText");
			_cuddleTimeText = _infoArea.SearchForNamedChild<Text>("CuddleTime");
			_rewardText = _rewardArea.SearchForNamedChild<Text>("RewardText");
			_polaroidFooterText = _polaroid.SearchForNamedChild<Text>("Text");
			_catAndCustomerRoot = base.transform.SearchForNamedChild("CatAndCustomerRoot");
			_catAnimation = _catAndCustomerRoot.SearchForNamedChild<SkeletonAnimation>("CatAnimation");
			_customerAnimation = _catAndCustomerRoot.SearchForNamedChild<SkeletonAnimation>("CustomerAnimation");
			_catAndCustomerCam = _catAndCustomerRoot.SearchForNamedChild<Camera>("CatCamera");
			Transform timerRoot = _infoArea.SearchForNamedChild("Timer");
			_timerText = timerRoot.SearchForNamedChild<Text>("TimerText");
			_bonusRibbon = _contents.SearchForNamedChild<Image>("Ribbon");
		}

		/// <summary>
		/// The camera starts disabled so it does not render every frame. SetRenderTexturesOnCameras
		/// enables it for a single manual render.
		/// </summary>
		private void Start()
		{
			_catAndCustomerCam.gameObject.SetActive(false);
			SetFontColours();
			if(PlayerPrefs.GetInt("LowGraphicsMode") == 1)
			{
				_catAndCustomerRoot.gameObject.SetActive(false);
				_useLowGraphicsLoading = true;
			}
			else
			{
				SetupCatAndCustomer();
			}

		}

		/// <summary>
		/// Once SetRenderTexturesOnCameras destroys the root, Unity's overloaded null check makes
		/// the root compare as null, so this stops running.
		/// </summary>
		private void Update()
		{
			if(!_useLowGraphicsLoading && null != _catAndCustomerRoot)
			{
				UpdateCatAndCustomerRootPositions();
			}
		}

		/// <summary>
		/// Places the Spine root at a screen point off the visible area, shifted 100 px left per
		/// sibling index so notes at different indexes get separate positions. For example, sibling
		/// index 2 gives x = -1500 - 200 = -1700, y = -1500.
		/// </summary>
		private void UpdateCatAndCustomerRootPositions()
		{
			Vector2 newPosition;
			newPosition.x = -1500 - (transform.GetSiblingIndex() * 100);
			newPosition.y = -1500;

			_catAndCustomerRoot.position = Camera.main.ScreenToWorldPoint(newPosition);
		}

		private void SetFontColours()
		{

			Color brownText = ColourReference.GetColour(ColourEnum.BrownColourText);
			// A chained assignment that gives all five texts the same brown colour.
			_timerText.color = (_polaroidFooterText.color = (_thankYouText.color = (_cuddleTimeText.color = (_rewardText.color = brownText))));
		}

		/// <summary>
		/// Contents and background start at zero scale so DoCollectionAnimation can scale them in.
		/// The ribbon is hidden first, then shown only when the flag is set. The graphics
		/// preference is read directly here, so this does not depend on Start having run.
		/// </summary>
		public void SetupNote(bool instant = false)
		{
			_contents.transform.localScale = Vector3.zero;
			_panelBG.transform.localScale = Vector3.zero;
			_bonusRibbon.gameObject.SetActive(false);
			if (ShouldDisplayBonusRibbon)
			{
				_bonusRibbon.gameObject.SetActive(true);
			}
			if(PlayerPrefs.GetInt("LowGraphicsMode") == 1)
			{
				SetStaticImage();
			}
			else
			{
				StartSetSkins(instant);
			}
			SetTexts();
		}

		/// <summary>
		/// Timeline: 0.5 s scale-in, 0.75 s pause, heart shown and timer triggered, 0.6 s pause,
		/// heart collectible spawned, 2.3 s pause, 0.5 s scale-out, then Kill. That comes to about
		/// 4.65 s in total. If skins are still loading, the static portrait is used instead.
		/// </summary>
		public void DoCollectionAnimation(CollectibleInstance collectibleInstance)
		{
			if (!this.FinishedLoading)
			{
				this.SetStaticImage();
			}
			base.transform.position = collectibleInstance.Behaviour.transform.position;
			RepositionPanel();
			StartPolaroidAnimation();
			Sequence sequence = DOTween.Sequence();
			sequence.OnStart(delegate
			{
				this._audioManager.PlaySFX(AudioEvent.SwooshIn);
			});
			sequence.Append(this._contents.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack));
			sequence.Join(this._panelBG.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack));
			sequence.AppendInterval(0.75f);
			sequence.AppendCallback(delegate
			{
				this._movingHeartImage.gameObject.SetActive(true);
				// SetParent keeps the heart's world position while moving it out of the reward
				// area into the note's root.
				this._movingHeartImage.transform.SetParent(base.transform);
			});
			sequence.AppendCallback(new TweenCallback(this.TriggerTimerAndHeartNumberUpdate));
			sequence.AppendInterval(0.6f);
			sequence.AppendCallback(delegate
			{
				this._audioManager.PlaySFX(AudioEvent.CollectHearts);
				this._movingHeartImage.gameObject.GetComponentInChildren<ParticleSystem>().Play();
				// The spawned collectible takes the source item's CatID and is moved to the
				// UIFrontEffects sorting layer so it draws above the note.
				CollectibleBehaviour collectibleBehaviour = this._collectibleManager.CreateCollectible(Currency.Hearts, (long)this.GetAmountToAward(), this._movingHeartImage.transform.position, true, true);
				collectibleBehaviour.CollectibleInstance.CatID = collectibleInstance.CatID;
				collectibleBehaviour.gameObject.GetComponentInChildren<SpriteRenderer>().sortingLayerName = "UIFrontEffects";
				collectibleBehaviour.gameObject.GetComponentInChildren<ParticleSystemRenderer>().sortingLayerName = "UIFrontEffects";
				collectibleBehaviour.PutAmountTextOverImage();
				Color heartColour = this._movingHeartImage.color;
				// Once the collectible carries the amount, the note's heart is dimmed to 20% alpha
				// and its amount text is hidden.
				heartColour.a = 0.2f;
				this._movingHeartImage.color = heartColour;
				this._movingHeartImage.GetComponentInChildren<Text>().gameObject.SetActive(false);
			});
			sequence.AppendInterval(2.3f);
			sequence.AppendCallback(delegate
			{
				this._audioManager.PlaySFX(AudioEvent.SwooshOut);
			});
			sequence.Append(base.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack));
			sequence.AppendCallback(new TweenCallback(Kill));
		}

		/// <summary>
		/// Spawns the same heart collectible as the animated path, but takes CatID from the cat
		/// instance. It then removes the source collectible from the world and destroys its object.
		/// </summary>
		public void CreateCollectibleWithoutAnimationPlaying()
		{
			CollectibleBehaviour newCollectible = _collectibleManager.CreateCollectible(Currency.Hearts, (long)GetAmountToAward(), _movingHeartImage.transform.position, true, true);
			newCollectible.CollectibleInstance.CatID = _catInstance.ItemID;
			newCollectible.gameObject.GetComponentInChildren<SpriteRenderer>().sortingLayerName = "UIFrontEffects";
			newCollectible.gameObject.GetComponentInChildren<ParticleSystemRenderer>().sortingLayerName = "UIFrontEffects";
			newCollectible.PutAmountTextOverImage();

			_worldManager.RemoveCollectibleFromWorld(this.noteBehaviour.CollectibleInstance);

			if (null != this.noteBehaviour && null != this.noteBehaviour.gameObject)
			{
				UnityEngine.Object.Destroy(this.noteBehaviour.gameObject);
			}
		}

		/// <summary>
		/// A one-shot bake: renders the camera into a 256x256 texture with a 16-bit depth buffer,
		/// then copies it with ReadPixels from the active render texture. Apply uploads the copy
		/// before it is shown. The Spine root is destroyed afterwards because the picture no longer
		/// needs it.
		/// </summary>
		public void SetRenderTexturesOnCameras()
		{

			int rtSize = 256;
			_catAndCustomerCam.gameObject.SetActive(true);
			catRT = new RenderTexture(rtSize, rtSize, 16, RenderTextureFormat.ARGB32);
			catRT.Create();

			_catAndCustomerCam.targetTexture = catRT;
			_catAndCustomerCam.Render();
			RenderTexture.active = catRT;
			Texture2D catOutput = new Texture2D(rtSize, rtSize, TextureFormat.RGBA32, false);
			catOutput.ReadPixels(new Rect(0, 0, rtSize, rtSize), 0, 0);
			catOutput.Apply();

			RenderTexture.active = null;
			_catAndCustomerCam.targetTexture = null;
			_rawImage.texture = catOutput;
			Destroy(_catAndCustomerRoot.gameObject);
		}

		/// <summary>
		/// Zero time scale freezes both skeletons, so the single render captures a fixed pose.
		/// </summary>
		private void SetupCatAndCustomer()
		{
			_customerAnimation.AnimationState.TimeScale = 0;
			_catAnimation.AnimationState.TimeScale = 0;
		}

		/// <summary>
		/// The footer joins the localized cat name and the customer name with " &amp; ". A zero
		/// duration still gets formatted, and is also logged.
		/// </summary>
		private void SetTexts()
		{
			_amountText.text = amountToReward.ToString();
			_polaroidFooterText.text = _localizationManager.GetString((_catInstance.Data as CatItemData).Name) + " & " + _customerName;
			_timerText.text = TimeManager.GetFriendlyTimeString(_timeTaken, true);
			if(_timeTaken == TimeSpan.Zero)
			{
				Debug.Log("TimeSpan is Zero");
			}
		}

		/// <summary>
		/// Sets both flags, so the polaroid fades in StaticImage and its flash stops waiting.
		/// </summary>
		private void SetStaticImage()
		{
			_catAndCustomerRoot.gameObject.SetActive(false);
			CatItemData catItemData = _dataManger.CatsDB.GetByID(_catInstance.ItemID) as CatItemData;
			_staticImage.gameObject.SetActive(true);

			_resourceManager.GetCatPortraitIntoImage(catItemData.ResourceTag, _staticImage);
			_staticPortraitLoaded = true;
			FinishedLoading = true;
		}

		private void StartSetSkins(bool instant)
		{
			StartCoroutine(SetSkins(instant));
		}

		/// <summary>
		/// Steps run in this order: the customer skin coroutine finishes, the cat skin is set, both
		/// skeletons are reset to setup pose and refreshed with Update(0), one frame passes, then
		/// the render. The custom skin and render texture are only freed 0.1 s after the pixels
		/// were copied.
		/// </summary>
		private IEnumerator SetSkins(bool instant)
		{

			yield return StartCoroutine(SetCustomerSkin(instant));

			CatItemData catData = _dataManger.CatsDB.GetByID(_catInstance.ItemID);
			_catAnimation.skeleton.SetSkin(catData.ResourceTag);
			_customerAnimation.skeleton.SetSlotsToSetupPose();
			_catAnimation.skeleton.SetSlotsToSetupPose();
			_customerAnimation.Update(0);
			_catAnimation.Update(0);

			yield return null;

			SetRenderTexturesOnCameras();

			yield return new WaitForSeconds(0.1f);

			if (null != _customSkin)
			{
				_customSkin.Clear();
			}

			catRT.Release();

			Resources.UnloadUnusedAssets();
			AtlasUtilities.ClearCache();

		}

		/// <summary>
		/// For each part, fill default mixes if needed and request one sprite per resource index.
		/// Then wait for the loads, clone template attachments with the loaded sprites into the
		/// custom skin, and apply it. This runs once per note, because the components list is
		/// dropped at the end.
		/// </summary>
		public IEnumerator SetCustomerSkin(bool instant)
		{
			var skeleton = _customerAnimation.Skeleton;
			_sourceMaterial = _customerAnimation.SkeletonDataAsset.atlasAssets[0].materials[0];
			_customSkin = _customSkin ?? new Skin("custom skin");
			var templateSkin = skeleton.Data.FindSkin(_templateAttachmentSkin);
			var dressedShirt = false;

			foreach (var component in _customerComponents)
			{
				var partType = _partLookupManager.GetPartDataForID(component.PartID);
				var resources = _partLookupManager.GetResourcesForPartType(partType.Type);

				// A dress shirt changes which neck slot is used when attachments are cloned below.
				if (partType.Type == "Shirts" && partType.Tags.Contains("DRESSSHIRT"))
				{
					dressedShirt = true;
				}

				// A length mismatch is only logged; processing continues.
				if (resources.SlotValues.Length != resources.AttachmentValues.Length)
				{
					Debug.LogErrorFormat("Data error: Slot Values length must be equivalent to Attachment Values length. PartTypeToMixes ID: {0}", resources.ID);
				}

				// Default mixes pair SlotValues[i] with AttachmentValues[i]. They are added to the
				// component's own list, and only when it is empty.
				if (component.Mixes.Count < 1)
				{
					for (int i = 0; i < resources.SlotValues.Length; i++)
					{
						component.Mixes.Add(new CustomerPartMixInstance(resources.SlotValues[i], resources.AttachmentValues[i]));
					}				
				}

				// Mix j is loaded from partType.Resources[j]. Indexes past the end of Resources
				// are logged and skipped, and empty resource names make no request.
				for (var j = 0; j < component.Mixes.Count; j++)
				{
					if(j >= partType.Resources.Length)
					{
						Debug.LogErrorFormat("Component Overflow on: {0}", partType.Alias);
					}
					else
					{
						if (partType.Resources[j] != "")
						{
							// The ID is added before the request, so a callback that fires during
							// the call still finds it to remove.
							_loadingAssets.Add(_resourceManager.GetCustomerPartBundleID(partType.Path, partType.Resources[j]));
							_resourceManager.GetCustomerPartIntoCustomerPartMixInstance(partType.Path, partType.Resources[j], component.Mixes[j], OnCustomerPartLoaded);
						}
					}
				}
			}
			// Gives up after 2000 frames (about 33 s at 60 fps). Parts still loading then have no
			// sprite and are skipped by the null check below.
			var abortTimer = 2000;
			while (_loadingAssets.Any() && abortTimer > 0)
			{
				abortTimer--;
				yield return null;
			}
			foreach (var component in _customerComponents)
			{
				foreach (var mix in component.Mixes)
				{
					// Neck rule: with a dress shirt, Neck_A is skipped and Neck_B is used. Without
					// one, it is the reverse.
					if (null != mix.sprite && !(mix.slot == "Neck_A" && dressedShirt) && !(mix.slot == "Neck_B" && !dressedShirt)) {
						var slotIndex = skeleton.FindSlotIndex(mix.slot);
						// Slots with no matching attachment under the template skin are skipped;
						// otherwise the clone takes the part sprite and the atlas's first
						// material.
						var attachment = templateSkin.GetAttachment(slotIndex, mix.key);
						if (null != attachment)
						{
							var clonedAttachment = attachment.GetRemappedClone(mix.sprite, _sourceMaterial);
							_customSkin.AddAttachment(slotIndex, mix.key, clonedAttachment);
						}
					}
				}
				// When not instant, cloning is spread out at one component per frame.
				if (!instant)
				{
					yield return null;
				}
			}
			// Once the skin holds the clones, the mix sprites are cleared and the component list
			// is released.
			skeleton.SetSkin(_customSkin);
			foreach (var component in _customerComponents)
			{
				foreach (var mix in component.Mixes)
				{
					mix.SetSprite(null);
				}
			}
			_customerComponents = null;

			AtlasUtilities.ClearCache();
			skeleton.SetSlotsToSetupPose();
			_customerAnimation.Update(0);
			Resources.UnloadUnusedAssets();

			CustomerSkinLoaded = true;
			FinishedLoading = true;
			yield return null;
		}




		/// <summary>
		/// Converts seconds into the stored duration; for example, 90.5 gives 1 minute 30.5
		/// seconds.
		/// </summary>
		private void TimerCallback(float newTime)
		{
			_timeTaken = TimeSpan.FromSeconds(newTime);
		}

		public void TriggerTimerAndHeartNumberUpdate()
		{
			StartCoroutine(RunTimerAndHeartNumberUpdate());
		}

		private IEnumerator RunTimerAndHeartNumberUpdate()
		{
			yield return null;
		}

		public float GetAmountToAward()
		{
			return amountToReward;
		}

		/// <summary>
		/// Moves the note to the front of its siblings. Half the panel size is converted from
		/// canvas units to pixels via scaleFactor and then to viewport fractions, and the centre is
		/// clamped between the screen edges and between the menu bar's top and the screen top.
		/// Example: half-width 0.25 and note x 0.1 gives left edge -0.15, so x becomes 0.25. Right
		/// and top checks run last and win when the panel is larger than the screen.
		/// </summary>
		private void RepositionPanel()
		{
			base.gameObject.transform.SetAsLastSibling();
			Vector2 location = base.transform.position;
			Camera mainCamera = Camera.main;
			Canvas canvas = GameObject.Find("StatusViewCanvas/ResizableCanvas").GetComponent<Canvas>();
			float menuBarHeight = _menuPanel.GetComponent<RectTransform>().rect.height * canvas.scaleFactor;
			Vector2 menuBarTopViewport = mainCamera.ScreenToViewportPoint(new Vector2(0, menuBarHeight));
			Rect panelRect = _panelBG.GetComponent<RectTransform>().rect;
			float halfPanelWidth = panelRect.width / 2f * canvas.scaleFactor;
			float halfPanelHeight = panelRect.height / 2f * canvas.scaleFactor;
			Vector2 screenPoint = new Vector2(halfPanelWidth, halfPanelHeight);
			Vector2 halfPanelViewportSize = mainCamera.ScreenToViewportPoint(screenPoint);
			Vector2 noteViewportPosition = mainCamera.WorldToViewportPoint(location);
			float leftEdge = noteViewportPosition.x - halfPanelViewportSize.x;
			float rightEdge = noteViewportPosition.x + halfPanelViewportSize.x;
			float bottomEdge = noteViewportPosition.y - halfPanelViewportSize.y;
			float topEdge = noteViewportPosition.y + halfPanelViewportSize.y;
			float clampedX = noteViewportPosition.x;
			float clampedY = noteViewportPosition.y;
			if (leftEdge < 0f)
			{
				clampedX = halfPanelViewportSize.x;
			}
			if (rightEdge > 1f)
			{
				clampedX = 1f - halfPanelViewportSize.x;
			}
			if (bottomEdge < menuBarTopViewport.y)
			{
				clampedY = menuBarTopViewport.y + halfPanelViewportSize.y;
			}
			if (topEdge > 1f)
			{
				clampedY = 1f - halfPanelViewportSize.y;
			}
			// The position is converted back only if clamping moved it; the note then tweens there
			// over 0.2 s.
			if (Math.Abs(clampedX - noteViewportPosition.x) > Mathf.Epsilon || Math.Abs(clampedY - noteViewportPosition.y) > Mathf.Epsilon)
			{
				location = mainCamera.ViewportToWorldPoint(new Vector3(clampedX, clampedY, 0f));
			}
			base.transform.DOMove(location, 0.2f, false);
		}

		public void StartPolaroidAnimation()
		{
			StartCoroutine(RunPolaroidAnimation());
		}

		/// <summary>
		/// RawImage fades in only when no static portrait was loaded and is hidden otherwise.
		/// StaticImage fades in only when one was, and the backing and inner frame always fade.
		/// Everything starts transparent, waits 0.45 s, then fades in over 0.45 s while the
		/// polaroid slides from (-61, 35) to (-57, -19). The flash image fades out only after
		/// FinishedLoading.
		/// </summary>
		private IEnumerator RunPolaroidAnimation()
		{
			float animationDuration = 0.45f;
			List<Image> ImagesToFade = new List<Image>();
			foreach (Image image in _polaroid.GetComponentsInChildren<Image>())
			{
				if (image.name == "RawImage")
				{
					if (!_staticPortraitLoaded)
					{
						ImagesToFade.Add(image);
					}
					else
					{
						image.gameObject.SetActive(false);
					}
				}
				if (image.name == "StaticImage" && _staticPortraitLoaded)
				{
					ImagesToFade.Add(image);
				}
				if (image.name == "PolaroidBacking" || image.name == "PolaroidInner")
				{
					ImagesToFade.Add(image);
				}
			}
			Text[] childTexts = _polaroid.GetComponentsInChildren<Text>();
			Sequence sequence = DOTween.Sequence();
			foreach (Image image in ImagesToFade)
			{
				Color imageColour = image.color;
				imageColour.a = 0f;
				image.color = imageColour;
			}
			foreach (Text text in childTexts)
			{
				Color textColour = text.color;
				textColour.a = 0f;
				text.color = textColour;
			}
			yield return new WaitForSeconds(0.45f);
			foreach (Image image in ImagesToFade)
			{
				image.DOFade(1f, animationDuration);
			}
			foreach (Text text in childTexts)
			{
				text.DOFade(1f, animationDuration);
			}
			_polaroid.transform.localPosition = new Vector2(-61f, 35f);
			sequence.Append(_polaroid.DOLocalMove(new Vector2(-57f, -19f), animationDuration, false).SetEase(Ease.OutSine));
			while (!FinishedLoading)
			{
				yield return null;
			}
			_flashImage.DOFade(0f, 0.4f);
			yield break;
		}

		/// <summary>
		/// Hides the note while a snapshot is taken; HandleSnapshotComplete shows it again.
		/// </summary>
		public void HandleSnapshotReady()
		{
			base.gameObject.SetActive(false);
		}

		public void HandleSnapshotComplete(bool fullCafe)
		{
			base.gameObject.SetActive(true);
		}

		public void OnDestroy()
		{
			_snapshotModeManager.OnSnapshotReady -= HandleSnapshotReady;
			_snapshotModeManager.OnSnapshotComplete -= HandleSnapshotComplete;
		}

		/// <summary>
		/// Stopping coroutines keeps SetSkins from continuing after destruction. The note leaves
		/// the manager's list, and both the source collectible and the note are destroyed before
		/// the atlas cache is cleared and a garbage collection is forced.
		/// </summary>
		public void Kill()
		{
			if (_customSkin != null)
			{
				_customSkin.Clear();
				_customSkin = null;
			}
			StopAllCoroutines();
			_collectibleManager.CustomerNotes.Remove(this);
			if (null != noteBehaviour)
			{
				Destroy(noteBehaviour.gameObject);
			}
			Destroy(gameObject);
			AtlasUtilities.ClearCache();
			GC.Collect();
		}

    }
}
