/*
 * A scroll-list card for one cat that shows its portrait, rarity outline, first trait, level,
 * localized name and three progress bars toward its next upgrade. It also puts the cat into the
 * world when the card is dragged out. Zenject injection supplies the managers. Start then finds
 * the child UI elements by path and does the first refresh, so RefreshCardFields depends on Start
 * having run. Dragging out goes through RemoveCard, which calls PickUpCat and then GetCat; GetCat
 * picks up the cat's existing world behaviour or creates it first. The nested Factory attaches the
 * ItemInstance right after creating the card, before Start reads it.
 */
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Behaviours;
using CatCafe.Instances;
using CatCafe.Localization;
using CatCafe.Managers;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.CustomScrollRect
{
    public class CatCard : ScrollRectCard
    {
        private Image _portrait;
        private Image _bgOutline;
        private Image _trait;
        private Text  _levelText;
        private Text  _nameText;

        private LocalizedText _localizedName;
        private Transform     _matchHolder;
        private Image         _match1;
        private Image         _match2;
        private Image         _match3;

        private CatManager      _catManager;
        private WorldManager    _worldManager;
        private DataManager     _dataManager;
        private ResourceManager _resourceManager;
        private HintsManager    _hintsManager;


        [Inject]
        void Initialise(CatManager catManager, WorldManager worldManager, DataManager dataManager,
            ResourceManager resourceManager, HintsManager hintsManager)
        {
            _catManager      = catManager;
            _worldManager    = worldManager;
            _dataManager     = dataManager;
            _resourceManager = resourceManager;
            _hintsManager    = hintsManager;
            // soundEventDragOut is a field of the base card; cat cards give it the TakeOutCat
            // event.
            soundEventDragOut = AudioEvent.TakeOutCat;
        }

        public override void RemoveCard(PointerEventData data)
        {
            // Base removal runs first, then the same pointer data is handed on so the drag carries
            // on with the cat itself.
            base.RemoveCard();
            PickUpCat(data);
        }

        public void PickUpCat(PointerEventData data)
        {
            GetCat(data);
            _hintsManager.DragHint.Hide();
        }

        protected override void Start()
        {
            base.Start();
            // These paths are tied to the card prefab's hierarchy; renaming a child there means
            // changing the matching path here.
            _portrait    = transform.SearchForNamedChild<Image>("CardHolder/Portrait");
            _trait       = transform.SearchForNamedChild<Image>("CardHolder/TraitAndLevelHolder/Trait/Trait1");
            _bgOutline   = transform.SearchForNamedChild<Image>("CardHolder/BGOutline");
            _levelText   = transform.SearchForNamedChild<Text>("CardHolder/TraitAndLevelHolder/LevelHolder/Level/LevelText");
            _nameText    = transform.SearchForNamedChild<Text>("CardHolder/Name/NameText");
            _localizedName =  _nameText.GetComponent<LocalizedText>();
            _matchHolder = transform.SearchForNamedChild("DetailBarHolder");
            _match1      = _matchHolder.SearchForNamedChild<Image>("Match1");
            _match2      = _matchHolder.SearchForNamedChild<Image>("Match2");
            _match3      = _matchHolder.SearchForNamedChild<Image>("Match3");

            // The first refresh comes after every lookup because RefreshCardFields writes to all
            // of these fields.
            RefreshCardFields();
        }

        public override void RefreshCardFields()
        {
            base.RefreshCardFields();
            var instance = (CatInstance) ItemInstance;

            // A level of zero hides the whole card and skips every update below.
            if (instance.Level == 0)
            {
                gameObject.SetActive(false);
                return;
            }

            // The portrait stays black until the asynchronous load completes; the callback then
            // restores white and applies the sprite at native size scaled to 0.55.
            _portrait.color = Color.black;

            //Get Data
            var catData = _dataManager.CatsDB.GetByID(ItemInstance.ItemID);
            _resourceManager.GetCatPortraitAsync(catData.ResourceTag, sprite =>
            {
                _portrait.color = Color.white;
                _portrait.sprite = sprite;
                _portrait.SetNativeSize();
                _portrait.transform.localScale = new Vector3(0.55f, 0.55f, 1.0f);
            });

            _bgOutline.color   = ColourReference.GetColourFromItemRarity(catData.Rarity);
            _levelText.text    = instance.Level.ToString();

            _resourceManager.GetSpriteFromCatTraitIntoImage(catData.Traits[0], _trait);

            _localizedName.SetKeyAndUpdate(catData.Name);

            //Set Match Data
            var itemRequirements = _catManager.GetItemRequirementsToUpgradeForCatInstance(instance);

            // The loop runs from the last requirement to the first. Index 1 drives Match2 and
            // every other index drives Match1, so with more than two requirements index 0 is
            // handled last and its values are the ones Match1 keeps.
            for (int i = itemRequirements.Count - 1; i >= 0; i--)
            {
                var itemId             = itemRequirements[i].id;
                var currency           = _worldManager.GetInventory().GetItemAmount(itemId);
                var requirementAmount = itemRequirements[i].amount;

                if (i == 1)
                {
                    if (currency >= requirementAmount)
                    {
                        _match2.color = ColourReference.GetColour(ColourEnum.CompleteBar);
                    }
                    else
                    {
                        _match2.color = ColourReference.GetColour(ColourEnum.IncompleteBar);
                    }

                    // The ratio is mapped onto 0.36–0.64; e.g. 5 of 10 items gives 0.5, so the
                    // fill is 0.36 + 0.14 = 0.50.
                    var fillAmount2 = (float)currency / (float)requirementAmount;
                    fillAmount2    = 0.36f + (fillAmount2 * 0.28f);
                    _match2.fillAmount = fillAmount2;
                }
                else
                {
                    if (currency >= requirementAmount)
                    {
                        _match1.color = ColourReference.GetColour(ColourEnum.CompleteBar);
                    }
                    else
                    {
                        _match1.color = ColourReference.GetColour(ColourEnum.IncompleteBar);
                    }

                    // Match1 covers 0–0.31; e.g. 5 of 10 gives 0.155. The three fill ranges,
                    // 0–0.31, 0.36–0.64 and 0.68–1.0, do not overlap.
                    var fillAmount = (float)currency / (float)requirementAmount;
                    fillAmount         *= 0.31f;
                    _match1.fillAmount = fillAmount;
                }
            }

            //Hard value added as block has different width
            var currentHeartAmountForLevel = instance._heartsForLevel;
            var requirementHeartAmount     = _catManager.GetHeartRequirementsToUpgradeForRarityAndLevel(catData.Rarity, instance.Level);
            // Hearts map onto 0.68–1.0; e.g. 3 of 4 hearts gives 0.68 + 0.75 × 0.32 = 0.92.
            var fillAmount3                = (float) currentHeartAmountForLevel / (float) requirementHeartAmount;
            _match3.fillAmount = 0.68f + fillAmount3 * 0.32f;

            // The bar turns pink only once the heart requirement is met.
            if (currentHeartAmountForLevel >= requirementHeartAmount)
            {
                _match3.color = ColourReference.GetColour(ColourEnum.HeartPink);
            }
            else
            {
                _match3.color = ColourReference.GetColour(ColourEnum.IncompleteBar);
            }
        }

        void GetCat(PointerEventData data)
        {
            // A cat already in the world is picked up from where it is. Otherwise it is created
            // first, because Behaviour is read only after CreateCatInWorldFromInstance, and the
            // new cat also meows.
            if (ItemInstance.IsInWorld)
            {
                ((CatBehaviour)ItemInstance.Behaviour).PickUp(data, this);
            }
            else
            {
                _catManager.CreateCatInWorldFromInstance((CatInstance)ItemInstance);
                var instanceBehaviour = ((CatBehaviour)ItemInstance.Behaviour);
                instanceBehaviour.PickUp(data, this);
                instanceBehaviour.Meow();
            }
        }

        public class Factory : Factory<CatCard>
        {
            [Inject]
            public void Initialise()
            {
            }

            public CatCard Create(ItemInstance itemInstance)
            {
                var card = Create();
                // ItemInstance is set right after creation so that Start's refresh finds it.
                card.ItemInstance = itemInstance;
                return card;
            }
        }
    }
}
