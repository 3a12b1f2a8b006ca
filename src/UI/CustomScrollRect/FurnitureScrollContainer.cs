/*
 * Runs a horizontal tray of furniture cards for customising the cafe, built from the furniture
 * manager's valid customisation instances and grouped under tabs by furniture type. Zenject
 * injects the managers, CheckSetup finds child objects by name, and Awake collects the tabs, hooks
 * the content drag event and applies iPhone X offsets. Show builds the cards, then starts a
 * coroutine that every 0.1 s selects the tab of the leftmost on-screen card. NavigateToCategory
 * pauses that coroutine while it tweens the strip to a card. The shift methods move the body, the
 * arrow root and the clear-cafe button together between an up and a down layout, and the clear
 * button's visibility follows ShouldShowClearFurnitureButton, which is set from the player level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CatCafe;
using CatCafe.Behaviours;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UIControllers;
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.CustomScrollRect
{
    public class FurnitureScrollContainer : ScrollRectContainer
    {
        #region Fields

        /// <summary>
        /// Cards created in BuildContents, one per furniture instance and in the same order;
        /// cleared together with _cardRectTransformList, whose count decides whether the cache is
        /// rebuilt.
        /// </summary>
        private List<FurnitureCard> _furnitureCards = new List<FurnitureCard>();

        /// <summary>
        /// Left offset before the first card, used only when NavigateToCategory computes its scroll
        /// target.
        /// </summary>
        private float HORIZONTAL_SCROLL_PADDING = 9.5f;

        /// <summary>
        /// Set in OnEnable from the player level; ShowRecycleArea brings the clear button back only
        /// when this is true.
        /// </summary>
        public bool ShouldShowClearFurnitureButton;

        /// <summary>
        /// Clear-cafe button positions for the up and down layouts; anchoredPosition is a Vector2,
        /// so z is dropped on assignment, and animated shifts only tween y.
        /// </summary>
        private Vector3 _clearCafeButtonStartPosition = new Vector3(62f, 230, -5);
        private Vector3 _clearCafeButtonLowerPosition = new Vector3(61f, -69f, -9);

        /// <summary>
        /// Set by a non-temporary ShiftDown and cleared by ShiftUp; a temporary ShiftDown leaves it
        /// unchanged.
        /// </summary>
        public bool IsDownShifted;

        /// <summary>
        /// when shift down button has been pressed and the content window moves to show tray at the bottom
        /// </summary>
        public float DownShiftedPosition;


        /// <summary>
        /// shifted up/down arrow position when shifted down (default position when shifted )
        /// </summary>
        public Vector2 ArrowDownShiftedPosition;

        /// <summary>
        /// default position of shift up/down arrow
        /// </summary>
        public Vector2 ArrowDefaultPosition;

        private Camera _mainCamera;
        private GameObject _tabs;

        private ScrollRectTab[] _tabList;
        private RectTransform _shiftButtonRoot;
        private Transform _rectBody;
        private Image _shiftDownButton;
        private Image _shiftUpButton;

        private Text _removeHintText;
        private Image _clearCafeButton;

        private RecycleArea _recycleArea;
        private FurnitureCard.Factory _furnitureFactory;
        private FurnitureManager _furnitureManager;
        private InventoryManager _inventoryManager;
        private StartableManager _startableManager;
        private DataManager _dataManager;

        /// <summary>
        /// Players below this level get no shift buttons on Show and a forced drag hint in
        /// FinishedAnimatingIn.
        /// </summary>
        public const float ShowHintLevelCutoff = 2;

        #endregion

        #region Zenject injection methods and setup

        /// <summary>
        /// Handle Zenject DI
        /// </summary>
        [Inject]
        private void InitializeManagers(FurnitureCard.Factory furnitureFactory, FurnitureManager furnitureManager,
            InventoryManager inventoryManager, DataManager dataManager)
        {
            _furnitureFactory = furnitureFactory;
            _furnitureManager = furnitureManager;
            _inventoryManager = inventoryManager;
            _dataManager = dataManager;
        }

        /// <summary>
        /// _tabs is searched under _rectBody, so _rectBody must be found before it.
        /// </summary>
        protected override void CheckSetup()
        {
            base.CheckSetup();
            _shiftButtonRoot = transform.SearchForNamedChild<RectTransform>("ShiftButtonRoot");
            _rectBody = transform.SearchForNamedChild("RectBody");
            _tabs = _rectBody.SearchForNamedChild("Tabs").gameObject;

            _shiftDownButton = _shiftButtonRoot.SearchForNamedChild<Image>("ShiftDownButton");
            _shiftUpButton = _shiftButtonRoot.SearchForNamedChild<Image>("ShiftUpButton");
            _removeHintText = _shiftButtonRoot.SearchForNamedChild<Text>("RemoveHintText");
            _recycleArea = transform.SearchForNamedChild<RecycleArea>("RecycleArea");
            _clearCafeButton = transform.SearchForNamedChild<Image>("ClearCafeButton", true);
        }

        protected void Awake()
        {
            base.Awake();

            // Needs _tabs to be set already; the tab array is read once here and reused by every
            // tab method.
            _tabList = _tabs.GetComponentsInChildren<ScrollRectTab>();
            _mainCamera = Camera.main;
            Contents.OnDragEvent += HandleContentsDragged;
            // iPhone X offsets are applied only here, once per component lifetime.
            DoIphoneXChanges();
        }

        private void OnEnable()
        {
            // The level is checked each time the object is enabled, so the clear button appears on
            // the first enable after the player reaches the required level.
            if (_inventoryManager.GetPlayerLevel() >=
                _dataManager.MiscConfigData.ClearFurnitureButtonLevelRequirement)
            {
                ShouldShowClearFurnitureButton = true;
                _clearCafeButton.gameObject.SetActive(true);
            }
            else
            {
                ShouldShowClearFurnitureButton = false;
                _clearCafeButton.gameObject.SetActive(false);
            }
        }

        #endregion

        #region Inherited methods

        /// <summary>
        /// Show and build the initial menu from the first tab
        /// </summary>
        /// <param name="selectedBehaviour">If detailed menu, selected behaviour (i.e. clean)</param>
        /// <param name="furnitureType"></param>
        public override void Show(BehaviourBase selectedBehaviour, FurnitureType furnitureType = FurnitureType.Normal)
        {
            base.Show(selectedBehaviour, furnitureType);
            _shiftButtonRoot.gameObject.SetActive(true);

            BuildContents(selectedBehaviour, furnitureType);
            // Content starts in the up layout, so the down arrow is shown and the up arrow hidden.
            SetSwitchButtonUp(false);

            // Overrides the activation two lines above, so low-level players see no shift buttons
            // at all.
            if (_inventoryManager.GetPlayerLevel() < ShowHintLevelCutoff)
            {
                _shiftButtonRoot.gameObject.SetActive(false);
            }

            // Stops the previous tab updater so that only one UpdateRoutine is running after
            // repeated Show calls.
            if (TabUpdateRoutine != null)
            {
                StopCoroutine(TabUpdateRoutine);
            }

            TabUpdateRoutine = StartCoroutine(UpdateRoutine());
        }

        /// <summary>
        /// Hide the menu
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            SetSwitchButtonUp(true);
            _hintsManager.DragHint.Hide();
            // Snaps back to the up layout with no animation and clears IsDownShifted, so the next
            // Show starts from the default layout.
            ShiftUp(true);
        }

        public void SetHintTextVisible(bool visible)
        {
            _removeHintText.gameObject.SetActive(visible);
        }

        public void SetRecycleAreaActive(bool active)
        {
            _recycleArea.gameObject.SetActive(active);
        }

        /// <summary>
        /// Hides the drag hint once a card has been dragged out
        /// </summary>
        protected override void CardWasDraggedOut()
        {
            _hintsManager.DragHint.Hide();
        }

        public void HandleContentsDragged()
        {
        }

        #endregion

        #region Shifting methods

        /// <summary>
        /// Exactly one arrow is active: true shows the up arrow, false shows the down arrow.
        /// </summary>
        private void SetSwitchButtonUp(bool up)
        {
            _shiftUpButton.gameObject.SetActive(up);
            _shiftDownButton.gameObject.SetActive(!up);
        }

        /// <summary>
        /// moving the whole content
        /// </summary>
        /// <param name="isInstant">if instant then it won't move with animation</param>
        public void ShiftUp(bool isInstant = false)
        {
            // Instant mode sets full anchored positions; animated mode tweens only y over 0.2 s
            // and leaves x where it is.
            if (isInstant)
            {
                (_rectBody.transform as RectTransform).anchoredPosition = Vector2.zero;
                _shiftButtonRoot.anchoredPosition = ArrowDefaultPosition;

                (_clearCafeButton.transform as RectTransform).anchoredPosition = _clearCafeButtonStartPosition;
            }
            else
            {
                (_rectBody.transform as RectTransform).DOAnchorPosY(0, 0.2f);
                (_shiftButtonRoot.transform as RectTransform).DOAnchorPosY(ArrowDefaultPosition.y, 0.2f);

                (_clearCafeButton.transform as RectTransform).DOAnchorPosY(_clearCafeButtonStartPosition.y, 0.2f);
            }

            // These run straight away, not when the tween ends, so the cards refresh at the start
            // of the animation.
            SetSwitchButtonUp(false);
            IsDownShifted = false;
            RefreshCardsInScrollView();
        }

        /// <summary>
        /// refresh the fields of every card inside the scrolling box
        /// </summary>
        private void RefreshCardsInScrollView()
        {
            foreach (FurnitureCard card in _furnitureCards)
            {
                card.RefreshCardFields();
            }
        }

        /// <summary>
        /// moving the whole content down
        /// </summary>
        public void ShiftDown()
        {
            // This overload is a permanent, animated shift, so IsDownShifted becomes true.
            ShiftDown(false);
        }

        /// <summary>
        /// moving the whole content down
        /// </summary>
        /// <param name="isTemp">if temporarily false it will set isDownShifted to true</param>
        /// <param name="isInstant">if instant then it won't move with animation</param>
        public void ShiftDown(bool isTemp, bool isInstant = false)
        {
            if (isInstant)
            {
                (_rectBody.transform as RectTransform).anchoredPosition = new Vector2(0, DownShiftedPosition);
                _shiftButtonRoot.anchoredPosition = ArrowDownShiftedPosition;

                (_clearCafeButton.transform as RectTransform).anchoredPosition = _clearCafeButtonLowerPosition;
            }
            else
            {
                (_rectBody.transform as RectTransform).DOAnchorPosY(DownShiftedPosition, 0.2f);
                (_shiftButtonRoot.transform as RectTransform).DOAnchorPosY(ArrowDownShiftedPosition.y, 0.2f);

                (_clearCafeButton.transform as RectTransform).DOAnchorPosY(_clearCafeButtonLowerPosition.y, 0.2f);
            }

            SetSwitchButtonUp(true);
            // A non-temporary shift sets the flag; a temporary one leaves it as it was. For
            // example, if the flag is true and ShiftDown(true) runs, it stays true.
            IsDownShifted |= !isTemp;

            RefreshCardsInScrollView();
        }

        #endregion

        #region Build methods

        /// <summary>
        /// The list must hold at least one element, and only its first type is used.
        /// </summary>
        public void BuildContents(List<FurnitureType> furnitureType)
        {
            BuildContents(null, furnitureType[0]);
        }

        /// <summary>
        /// Builds the menu from the selected items to a list of cards
        /// </summary>
        /// <param name="selectedBehaviour">Only build the content needed by this item</param>
        /// <param name="furnitureType">Furniture Type</param>
        public override void BuildContents(BehaviourBase selectedBehaviour, FurnitureType furnitureType = FurnitureType.Normal)
        {
            ItemType itemTypeToPickFrom = ItemType.FurnitureStorage;

            // With no FurnitureStorage item in the world, the method logs and returns before any
            // card or tab changes.
            if (_worldManager.GetAllItemsOfType(itemTypeToPickFrom).Count == 0)
            {
                Debug.LogErrorFormat("No items of type {0}", itemTypeToPickFrom.ToString());
                return;
            }

            // Runs before UpdateTabs, so it only sees tabs left active by the previous build; if
            // none match, tab 0 is selected.
            SetTabToSelectedFurnitureType(furnitureType);

            var instances = _furnitureManager.GetValidFurnitureForCustomisation();

            // Rebuild the cards cache if the Furniture instances have changed
            if (instances.Count() != _cardRectTransformList.Count)
            {
                foreach (RectTransform cardRectTransform in _cardRectTransformList)
                {
                    // Destroy only takes effect at the end of the frame, so the card is also
                    // deactivated to hide it at once.
                    cardRectTransform.gameObject.SetActive(false);
                    Destroy(cardRectTransform.gameObject);
                }

                _cardRectTransformList.Clear();
                _furnitureCards.Clear();

                foreach (ItemInstance itemInstance in instances)
                {
                    FurnitureCard furnitureCard = _furnitureFactory.Create(itemInstance);
                    // Passing false for worldPositionStays keeps the card's local layout values
                    // under ContentHolder.
                    furnitureCard.transform.SetParent(ContentHolder, false);
                    _furnitureCards.Add(furnitureCard);
                }
            }

            // The base build runs after every card has been parented under ContentHolder.
            base.BuildContents(selectedBehaviour, furnitureType);
            
            // Card visibility is filtered before the tabs are recomputed.
            UpdateFurnitureCardsShown(furnitureType);
            UpdateTabs();
        }

        /// <summary>
        /// Automatically scroll to the selected furniture type
        /// </summary>
        /// <param name="furnitureCategories"></param>
        public void NavigateToCategory(List<FurnitureType> furnitureCategories)
        {
            // While this flag is set, UpdateRoutine skips tab selection so that it does not fight
            // the scroll tween.
            NavigatingToSection = true;
            SetTabToSelectedFurnitureType(furnitureCategories[0]);

            // Work out the index from the furniture category
            int furnitureCardIndex = 0;
            // Picks the first card whose type is in the list; if no card matches, the index stays
            // 0 and the strip scrolls to the start.
            for (int i = 0; i < _furnitureCards.Count(); i++)
            {
                if (furnitureCategories.Contains(_furnitureCards[i]._referencedFurnitureData.FurnitureType))
                {
                    furnitureCardIndex = i;
                    break;
                }
            }

            // The first card's width stands in for every card. For example, with a width of 200,
            // WallCushioning 10 and index 3, x = -(9.5 + 210 × 3) = -639.5.
            float xPosition = -(HORIZONTAL_SCROLL_PADDING + (_cardRectTransformList[0].sizeDelta.x + WallCushioning) * furnitureCardIndex);
            // Stops scroll coroutines, inertia and the tab updater so that nothing else moves the
            // strip during the 0.15 s tween.
            Contents.StopAllCoroutines();
            Contents.ResetInertia();
            if (TabUpdateRoutine != null)
            {
                StopCoroutine(TabUpdateRoutine);
            }

            Sequence animationSequence = DOTween.Sequence();
            animationSequence.Append(Contents.transform.DOLocalMoveX(xPosition, 0.15f));
            // After the tween ends, bounds are re-checked, the tab updater restarts and the flag
            // clears, in that order.
            animationSequence.OnComplete(() =>
            {
                Contents.StartCoroutine(Contents.CheckBounds());
                TabUpdateRoutine = StartCoroutine(UpdateRoutine());
                NavigatingToSection = false;
            });
        }

        /// <summary>
        /// Updates the shown cards based on furniture type
        /// </summary>
        /// <param name="furnitureType"></param>
        public void UpdateFurnitureCardsShown(FurnitureType furnitureType)
        {
            // Wraps the single type in a list for the list overload.
            UpdateFurnitureCardsShown(new List<FurnitureType>() {furnitureType});
        }

        public void UpdateFurnitureCardsShown(List<FurnitureType> furnitureType)
        {
            SetTabToSelectedFurnitureType(furnitureType[0]);

            foreach (FurnitureCard furnitureCard in _furnitureCards)
            {
                // Only world floor and wall cards are filtered; a card is hidden when its ID
                // equals the customisation currently applied for its type, so the applied floor or
                // wall is not offered. Other cards keep their current active state.
                if (furnitureCard._referencedFurnitureData.FurnitureType == FurnitureType.WorldFloor ||
                    furnitureCard._referencedFurnitureData.FurnitureType == FurnitureType.WorldWall)
                {
                    bool visible = _worldManager.GetCustomisationID(furnitureCard._referencedFurnitureData.FurnitureType) != furnitureCard._referencedFurnitureData.ID;
                    furnitureCard.gameObject.SetActive(visible);
                }
            }

            // Refresh menus
            UpdateCardsInScrollView();
        }

        /// <summary>
        /// Updates the visibility of the tabs depending on what types of furniture are available
        /// </summary>
        public void UpdateTabs()
        {

            // Each tab is hidden, then shown if any card's type is in its FurnitureTypes. Cards
            // hidden by UpdateFurnitureCardsShown still count.
            foreach (ScrollRectTab tab in _tabList)
            {
                tab.gameObject.SetActive(false);
                
                foreach (FurnitureCard furnitureCard in _furnitureCards)
                {
                    if (tab.FurnitureTypes.Contains(furnitureCard._referencedFurnitureData.FurnitureType))
                    {
                        tab.gameObject.SetActive(true);
                    }
                }
                
            }
        }

        /// <summary>
        /// Sets a specific tab to selected via FurnitureType
        /// </summary>
        /// <param name="furnitureType"></param>
        public void SetTabToSelectedFurnitureType(FurnitureType furnitureType)
        {
            // Every active tab containing the type is selected and all others are deselected; if
            // none match, tab 0 is selected even when it is inactive.
            bool selectedOne = false;

            foreach (ScrollRectTab tab in _tabList)
            {
                if (tab.FurnitureTypes.Contains(furnitureType) && tab.gameObject.activeSelf)
                {
                    selectedOne = true;
                    tab.SetSelected(true);
                }
                else
                {
                    tab.SetSelected(false);
                }
            }

            if (!selectedOne)
                _tabList[0].SetSelected(true);
        }

        /// <summary>
        /// Gets the currently active Tab
        /// </summary>
        /// <returns></returns>
        public List<FurnitureType> GetTabSelected()
        {
            // Returns the first selected tab's types, or Normal when no tab is selected.
            foreach (ScrollRectTab tab in _tabList)
            {
                if (tab.GetSelected())
                {
                    return tab.FurnitureTypes;
                }
            }

            return new List<FurnitureType>() {FurnitureType.Normal};
        }

        public void ReturnToStartPosition()
        {
            // Tweens the content strip back to local x 0 over 0.1 s.
            Contents.DOKill();

            Contents.transform.DOLocalMoveX(0, 0.1f);
        }

        #endregion

        public override void FinishedAnimatingIn()
        {
            // The forced hint is hidden again by CardWasDraggedOut or Hide.
            if (_inventoryManager.GetPlayerLevel() < ShowHintLevelCutoff)
            {
                _hintsManager.DragHint.ForceShow();
            }
        }

        public void ShowRemoveAllFurnitureModal()
        {
            _furnitureManager.ShowRemoveAllFurnitureModal();
        }

        public void ShowRecycleArea(bool show)
        {
            // The recycle area and the clear button are never shown together; on hide, the button
            // returns only if the level requirement was met at the last OnEnable.
            if (show)
            {
                _recycleArea.Show();
                _clearCafeButton.gameObject.SetActive(false);
            }
            else
            {
                _recycleArea.Hide();
                if (ShouldShowClearFurnitureButton)
                {
                    _clearCafeButton.gameObject.SetActive(true);
                }
            }
        }

        private void DoIphoneXChanges()
        {
            // Zero-duration tweens place the tabs and arrows at their iPhone X positions straight
            // away.
            if (_deviceManager.IsiPhoneX)
            {
                _tabs.GetComponent<RectTransform>().DOAnchorPos(new Vector2(50, 245), 0);
                _shiftDownButton.GetComponent<RectTransform>().DOAnchorPos(new Vector2(-40, 0), 0);
                _shiftUpButton.GetComponent<RectTransform>().DOAnchorPos(new Vector2(-40, 0), 0);
            }
        }

        #region Tab Stuff

        /// <summary>
        /// Shared by Show, NavigateToCategory and its completion callback; it is stopped before
        /// each restart.
        /// </summary>
        public Coroutine TabUpdateRoutine;

        /// <summary>
        /// Updates the UI to display the correct tab
        /// </summary>
        /// <returns></returns>
        private IEnumerator UpdateRoutine()
        {
            while (true)
            {
                if (!NavigatingToSection)
                {
                    // Visible means the card's world position projects to viewport x strictly
                    // between 0 and 1 on the main camera.
                    List<RectTransform> visibleCards = _cardRectTransformList.Where(i => _mainCamera.WorldToViewportPoint(i.transform.position).x > 0 &&
                                                      _mainCamera.WorldToViewportPoint(i.transform.position).x < 1)
                                                          .ToList();
                    RectTransform leftmostCard = visibleCards[0];

                    foreach (var card in visibleCards)
                    {
                        // The card with the smallest anchorMin.x counts as leftmost.
                        if (card.anchorMin.x < leftmostCard.anchorMin.x)
                            leftmostCard = card;
                    }

                    FurnitureType furnitureType = leftmostCard.GetComponent<FurnitureCard>()._referencedFurnitureData.FurnitureType;

                    // Once the content's local x is at or below MaxScrollWidth, the last card's
                    // type is used instead, so the final tab can be selected even when its card is
                    // not leftmost.
                    if (Contents.transform.localPosition.x - Contents.MaxScrollWidth <= float.Epsilon)
                        furnitureType = _furnitureCards.Last()._referencedFurnitureData.FurnitureType;

                    SetTabToSelectedFurnitureType(furnitureType);
                }

                // Tab selection is re-evaluated every 0.1 s until the coroutine is stopped.
                yield return new WaitForSeconds(0.1f);
            }
        }

        #endregion
    }
}
