/*
 * Builds and manages the grid of cat cards shown in the inventory panel. Injection sets the
 * managers and finds child objects, Awake and Start adapt the layout to tall screens, and Start
 * creates the cards if none exist yet. OpenMenu refreshes every card and the owned counter, then
 * slides the panel in. AnimateOut slides it back out and hands control to the controller's Hide.
 * SortCats reorders the card list with one of the static comparers, then re-parents the cards so
 * the grid follows the new order.
 */
using System.Collections; 
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using CatCafe.Data;
using CatCafe.Instances;
using CatCafe.Enums;
using System.Linq;
using CatCafe.Managers;
using CatCafe.UIControllers;
using Zenject;
using Runaway.Extensions;

namespace CatCafe.UI.CatInventory
{
    public class CatInventoryContainer : UIBehaviour
    {
        /// <summary>
        /// OnScreenPosition and OffScreenPosition are the local y positions the panel tweens
        /// between in AnimateIn and AnimateOut.
        /// </summary>
        [SerializeField]
        public float
            OnScreenPosition = 175f,
            OffScreenPosition = -250f,
            AnimationSpeed = 5;

        WorldManager _worldManager;
        CatInventoryCards.Factory _catInventoryCardsFactory;
        DataManager _dataManager;
        AudioManager _audioManager;
        CatManager _catManager;
        public List<CatInventoryCards> cardInventory = new List<CatInventoryCards>();
        Transform _contentHolder;
        GameObject _iPhoneXAddition;
        DeviceManager _deviceManager;
        Text _catsOwned;
        
        /// <summary>
        /// Awake and Start read _deviceManager and _contentHolder, so this injection must run
        /// before them.
        /// </summary>
        [Inject]
        public void Initialise(WorldManager worldManager, CatInventoryCards.Factory catInventoryCardsFactory, DataManager dataManager, AudioManager audioManager, DeviceManager deviceManager, CatManager catManager)
        {
            _worldManager = worldManager;
            _catInventoryCardsFactory = catInventoryCardsFactory;
            _dataManager = dataManager;
            _audioManager = audioManager;
            _deviceManager = deviceManager;
            _catManager = catManager;
            _contentHolder = transform.SearchForNamedChild("BG/Viewport/Content");

            var catsOwnedHolder = transform.SearchForNamedChild("BG/AmountOfCatsHolder");
            _catsOwned = catsOwnedHolder.SearchForNamedChild<Text>("AmountOfCatsTotal");
        }
        
        void Awake()
        {
            _iPhoneXAddition = transform.SearchForNamedChild("BG/TopOfIphoneX").gameObject;
            
            // The extra top strip stays visible only on tall screens.
            if (!_deviceManager.IsTallScreen) {
                _iPhoneXAddition.SetActive(false);
            }
        }
        
        void Start()
        {
            // Tall screens use a constraint count of 2 on the grid instead of 3.
            if (_deviceManager.IsTallScreen)
            {
                _contentHolder.GetComponent<GridLayoutGroup>().constraintCount = 2;
            } else {
                _contentHolder.GetComponent<GridLayoutGroup>().constraintCount = 3;
            }
            
            // Cards are created here only if the list is still empty, so cards built earlier are
            // not duplicated.
            if(cardInventory.Count == 0) {
                CreateInventoryCards();
            }
        }

        /// <summary>
        /// Snaps the panel to the off-screen y, then tweens it to the on-screen y over 0.5 s with
        /// OutExpo, keeping x. The coroutine waits the same 0.5 s, so anything yielding on it
        /// resumes as the tween ends.
        /// </summary>
        public IEnumerator AnimateIn()
        {
            _audioManager.PlaySFX(AudioEvent.SlideInLong);
            transform.localPosition = new Vector2(transform.localPosition.x, OffScreenPosition);

            transform.DOLocalMove(new Vector2(transform.localPosition.x, OnScreenPosition), .5f).SetEase(Ease.OutExpo);
            yield return new WaitForSeconds(.5f);
        }

        /// <summary>
        /// After the 0.5 s slide-out, calls the controller's Hide, which runs the base hide and
        /// then CloseMenu.
        /// </summary>
        public IEnumerator AnimateOut(CatInventoryController catInventoryController)
        { 
            _audioManager.PlaySFX(AudioEvent.SlideOutLong);
            transform.DOLocalMove (new Vector2 (transform.localPosition.x, OffScreenPosition), .5f).SetEase (Ease.InExpo);
            yield return new WaitForSeconds (.5f);

            catInventoryController.Hide ();
        }

        public void RecreateCards()
        {
            // Unity destroys objects at the end of the frame, so the old cards still sit under the
            // content holder beside the new ones until then.
            foreach (var card in cardInventory) {
                Destroy (card.gameObject);
            }
            cardInventory.Clear ();
            CreateInventoryCards ();
        }

        /// <summary>
        /// Visits cats in the order given by SortCatsForDisplay and skips inactive ones. An owned
        /// cat gets a card bound to its instance, an unowned cat gets a data-only card only if its
        /// obtain method is Default, and any other unowned cat gets no card. If GetAllCats returns
        /// null, an error is logged and no cards are made.
        /// </summary>
        public void CreateInventoryCards()
        {
            var ownedCats = _worldManager.GetAllCats ();
            var itemInventory = new List<CatInventoryCards> ();

            if (ownedCats == null) {
                Debug.LogErrorFormat("No items of type {0}", ItemType.Cats.ToString());
                return;
            }

            var catsDataSorted = _catManager.SortCatsForDisplay(_dataManager.CatsDB.Items.ToList());

            foreach (var itemDatum in catsDataSorted)
            {
                if (itemDatum.IsActiveStatus == CatIsActiveStatus.No)
                {
                    continue;
                }

                // The owned IDs are re-projected for every data entry, so the cost grows with
                // owned count times database size.
                if(ownedCats.Select(i => i.ItemID).Contains(itemDatum.ID)) {
                    var item = (CatInstance)_worldManager.GetCatForItemID (itemDatum.ID);
                    var spawnedCard = _catInventoryCardsFactory.Create(item, itemDatum);
                    itemInventory.Add(spawnedCard);
                } else {
                    if(itemDatum.ObtainMethod == CatObtainMethod.Default) {
                        var spawnedCard = _catInventoryCardsFactory.Create(itemDatum);
                        itemInventory.Add(spawnedCard);
                    }
                }
            }

            foreach(var item in itemInventory) {
                // worldPositionStays false keeps each card's local values, so the grid lays it
                // out.
                item.transform.SetParent (_contentHolder, false);
                cardInventory.Add (item);
            }
        }

        /// <summary>
        /// Rebinds every card to the current instance for its ID, then writes the counter as
        /// owned/total. For example, 5 owned cats and 20 database entries gives "5/20". The total
        /// counts every CatsDB entry, including inactive ones that get no card.
        /// </summary>
        public void ResetContainer()
        {
            for (int i = 0; i < cardInventory.Count; i++) {
                var cardInventoryCatID = cardInventory [i].CatItemData.ID;
                cardInventory [i].RefreshCard(cardInventory [i].CatItemData, (CatInstance)_worldManager.GetCatForItemID (cardInventoryCatID));
            }

            var cats = _worldManager.GetAllCats();
            _catsOwned.text = cats.Count + "/" + _dataManager.CatsDB.Items.Count;
        }

        /// <summary>
        /// Refreshes the cards before the slide starts, so the panel comes in already showing
        /// current data.
        /// </summary>
        public void OpenMenu()
        {
            IsActive = true;
            gameObject.SetActive (true);
            ResetContainer();
            StartCoroutine(AnimateIn());
        }

        /// <summary>
        /// Hides at once with no animation. The controller calls this after AnimateOut finishes.
        /// </summary>
        public void CloseMenu()
        {
            IsActive = false;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// List.Sort is not stable, so cards that compare equal may swap places. A type not matched
        /// by the switch leaves the order as it is, but the cards are still re-parented.
        /// </summary>
        public void SortCats(CatInventorySortType type)
        {
            switch (type) {
                case CatInventorySortType.Number:
                    cardInventory.Sort(SortCatsByNumber);
                    break;
                case CatInventorySortType.Level:
                    cardInventory.Sort(SortCatsByLevel);
                    break;
                case CatInventorySortType.Discovered:
                    cardInventory.Sort(SortCatsByDiscovered);
                    break;
                case CatInventorySortType.Trait:
                    cardInventory.Sort(SortCatsByTrait);
                    break;
            }

            // Detaching all children and re-adding them in list order makes each card's sibling
            // index match its place in the sorted list, which sets the grid order.
            _contentHolder.DetachChildren();
            foreach (var card in cardInventory) {
                card.transform.SetParent (_contentHolder);
            }
        }
        
        void Update()
        {
            // Runs every frame: cards whose world y is above -8 are active, and the rest are
            // deactivated.
            foreach (var card in cardInventory) {
                if (card.transform.position.y > -8) {
                    card.gameObject.SetActive (true);
                } else {
                    card.gameObject.SetActive (false);
                }
            }
        }

        /// <summary>
        /// Cards are ordered by the number after the underscore of their IDs ("CAT_003" gives 3).
        /// </summary>
        static int SortCatsByNumber(CatInventoryCards cardA, CatInventoryCards cardB)
        {
            // Each ID needs an underscore followed by an integer. Without an underscore, indexing
            // [1] throws; with a non-numeric suffix, int.Parse throws.
            var cardNumberA = int.Parse(cardA.CatItemData.ID.Split('_')[1]);
            var cardNumberB = int.Parse(cardB.CatItemData.ID.Split('_')[1]);

            return cardNumberA.CompareTo(cardNumberB);
        }

        /// <summary>
        /// Owned cards (those with an instance) come before unowned ones. For example, if A is
        /// owned and B is not, 0.CompareTo(1) gives -1, so A sorts first. Two owned cards compare
        /// by ascending Level, and two unowned cards compare by ID number.
        /// </summary>
        static int SortCatsByLevel(CatInventoryCards cardA, CatInventoryCards cardB)
        {
            if (cardB.ItemInstance == null && cardA.ItemInstance == null)
            {
                var cardNumberA = int.Parse(cardA.CatItemData.ID.Split('_')[1]);
                var cardNumberB = int.Parse(cardB.CatItemData.ID.Split('_')[1]);

                return cardNumberA.CompareTo(cardNumberB);
            }

            if (cardB.ItemInstance == null && cardA.ItemInstance != null)
            {
                return 0.CompareTo(1);
            }

            if (cardA.ItemInstance == null && cardB.ItemInstance != null)
            {
                return 1.CompareTo(0);
            }

            var catCardA = (CatInstance)cardA.ItemInstance;
            var catCardB = (CatInstance)cardB.ItemInstance;

            return catCardA.Level.CompareTo(catCardB.Level);
        }

        /// <summary>
        /// Puts owned cards first and unowned cards after, and orders each group by ID number.
        /// </summary>
        static int SortCatsByDiscovered(CatInventoryCards cardA, CatInventoryCards cardB)
        {
            if (cardB.ItemInstance == null && cardA.ItemInstance == null)
            {
                var cardNumberA = int.Parse(cardA.CatItemData.ID.Split('_')[1]);
                var cardNumberB = int.Parse(cardB.CatItemData.ID.Split('_')[1]);

                return cardNumberA.CompareTo(cardNumberB);
            }

            if (cardB.ItemInstance == null && cardA.ItemInstance != null)
            {
                return 0.CompareTo(1);
            }

            if (cardA.ItemInstance == null && cardB.ItemInstance != null)
            {
                return 1.CompareTo(0);
            }

            var cardNumA = int.Parse(cardA.CatItemData.ID.Split('_')[1]);
            var cardNumB = int.Parse(cardB.CatItemData.ID.Split('_')[1]);

            return cardNumA.CompareTo(cardNumB);
        }

        /// <summary>
        /// Puts owned cards first. Two owned cards compare by the first entry of Traits, which must
        /// exist, and two unowned cards compare by ID number.
        /// </summary>
        static int SortCatsByTrait(CatInventoryCards cardA, CatInventoryCards cardB)
        {

            if (cardB.ItemInstance == null && cardA.ItemInstance == null)
            {
                var cardNumberA = int.Parse(cardA.CatItemData.ID.Split('_')[1]);
                var cardNumberB = int.Parse(cardB.CatItemData.ID.Split('_')[1]);

                return cardNumberA.CompareTo(cardNumberB);
            }

            if (cardB.ItemInstance == null && cardA.ItemInstance != null)
            {
                return 0.CompareTo(1);
            }

            if (cardA.ItemInstance == null && cardB.ItemInstance != null)
            {
                return 1.CompareTo(0);
            }

            var cardTraitA = cardA.CatItemData.Traits[0];
            var cardTraitB = cardB.CatItemData.Traits[0];

            return cardTraitA.CompareTo(cardTraitB);
        }
    }
}
