using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using DG.Tweening;
using Runaway.Extensions;
using CatCafe.Behaviours;
using CatCafe.Managers;
using CatCafe.Enums;
using CatCafe.Instances;
using System;
using UnityEngine.Events;
using CatCafe.UI.Effects;

namespace CatCafe.UI.Minigame
{
    /// <summary>
    /// Used for the restockable compartment and when the player opens the compartment to receive the reward.
    /// </summary>
    public class MGCompartment : InteractableBehaviour
    {
        CollectibleManager _collectibleManager;
        ItemManager _itemManager;
        ResourceManager _resourceManager;
        private AudioManager _audioManager;

        public ItemInfoInstance RewardInstance;

        #region Private Variables
        MinigameOpenCompartments _minigameOpenCompartmentsContainer;

        int _rewardAmount;

        Image _winningsIcon;
        Image _lid;
        bool _opened = false;

        //Stores the full string for the compartment used to spawn the reward after the compartment has been opened
        string _winningsString;
        //store reward for when game is in restock mode
        string _fullRewardString;

        //Animation variables
        Vector3 _lidRaisePosition;
        Vector3 _lidEndPosition;

        int _index;
        int _rewardIndex;
        #endregion

        #region Public Variables
        public int UIIndex;
        public bool Special;
        #endregion

        #region Zenject
        private FloatyTextBehaviour.Factory _floatyTextFactory;
        private FloatyTextBehaviour _hurryConfirmFloatyText;

        [Inject]
        public void Initialise(CollectibleManager collectibleManager, ItemManager itemManager, ResourceManager resourceManager, FloatyTextBehaviour.Factory floatyTextFactory, AudioManager audioManager)
        {
            _collectibleManager = collectibleManager;
            _itemManager = itemManager;
            _resourceManager = resourceManager;

            _floatyTextFactory = floatyTextFactory;

            _audioManager = audioManager;

            _lid = this.transform.SearchForNamedChild<Image>("Lid");
            _winningsIcon = this.transform.SearchForNamedChild<Image>("WinningsIcon");
        }
        #endregion

        /// <summary>
        /// Setup the cleaning pack with the given reward.
        /// </summary>
        /// <param name="reward">The reward to give.</param>
        public void SetupCompartment(string reward, MinigameOpenCompartments container, int rewardIndex, int index, int uiIndex, bool special = false)
        {
            // The reward string must be stored before the sprite lookup, which parses it.
            _fullRewardString = reward;
            _minigameOpenCompartmentsContainer = container;
            _index = index;
            UIIndex = uiIndex;
            Special = special;
            _rewardIndex = rewardIndex;

            //Setup visuals based on the given reward
            GetRewardSprite();

            _lidRaisePosition = new Vector3(0, 1, 0);

            // Compartments alternate: indices 0 and 2 slide the lid left, 1 and 3 right; any other
            // index goes left.
            switch (index)
            {
                case 0:
                    _lidEndPosition = new Vector3(-2, 0.5f, 0);
                    break;
                case 1:
                    _lidEndPosition = new Vector3(2, 0.5f, 0);
                    break;
                case 2:
                    _lidEndPosition = new Vector3(-2, 0.5f, 0);
                    break;
                case 3:
                    _lidEndPosition = new Vector3(2, 0.5f, 0);
                    break;
                default:
                    _lidEndPosition = new Vector3(-2, 0.5f, 0);
                    break;
            }


            StartCoroutine(Shake());
        }

        /// <summary>
        /// Workaround for the compartment not opening properly sometimes on the game's first play through.
        /// </summary>
        /// <returns></returns>
        private IEnumerator Shake()
        {
            // Keeps shaking unopened compartments until the player opens one; the loop ends once
            // the lid starts opening.
            while(!_opened == true)
            {
                // The integer overload of Random.Range excludes the maximum, so the wait is 3, 4
                // or 5 seconds.
                yield return new WaitForSeconds(UnityEngine.Random.Range(3, 6));
                if (_opened == false)
                {
                    transform.DOShakePosition(0.5f, 6);
                }
            }
        }

        /// <summary>
        /// Sets the items icon to be displayed on this compartment.
        /// </summary>
        private void GetRewardSprite()
        {
            List<ItemInfoInstance> ingredients = _itemManager.CreateGiftItemInstanceList(_fullRewardString);
            // Only the first parsed item becomes the reward and its icon; if none is built,
            // RewardInstance stays unset.
            if(ingredients[0] != null)
            {
                RewardInstance = ingredients[0];
                _resourceManager.GetSpriteForGiftItemInstanceIntoImage(RewardInstance, _winningsIcon);
            }
        }

        public override void OnTapStart(PointerEventData data)
        {
            if (_opened == true)
            {
                return;
            }

            //Cannot open a compartment if a reward prefab is moving
            if (_minigameOpenCompartmentsContainer.CanOpenCompartment <= 0)
            {
                return;
            }

            OpenCompartment();
        }

        /// <summary>
        /// Open the compartment and reveal the reward.
        /// </summary>
        private void OpenCompartment()
        {
            _audioManager.PlaySFX(AudioEvent.MinigameSuccess);

            // Spent immediately, before the animation, so rapid taps cannot open more than the
            // counter allows.
            _minigameOpenCompartmentsContainer.CanOpenCompartment--;

            //The sequence that is used to animate the compartment
            var sequence = DOTween.Sequence();

            //Start the animation sequence
            sequence.OnStart(() =>
            {
                // Set when the sequence starts, which also stops the shake loop.
                _opened = true;

                _lid.transform.DOBlendableMoveBy(_lidRaisePosition, 0.5f).SetEase(Ease.OutBack);
            });

            //Start lid animation
            sequence.AppendInterval(1f);
            // After the lid rises for one second it slides aside, and the reward is given at that
            // moment.
            sequence.AppendCallback(() =>
            {
                //Finish the lid animation
                _lid.transform.DOBlendableMoveBy(_lidEndPosition, 1f).SetEase(Ease.OutBack);
                
                //Give the reward to the player
                CheckRewardToGivePlayer(_fullRewardString);

                // Sends the UI index, not the layout index, so listeners can match their own
                // slots.
                _minigameOpenCompartmentsContainer.OnCompartmentOpened.Invoke(UIIndex);
            });

            sequence.AppendInterval(1);
            sequence.AppendCallback(() =>
            {
                // The lid is hidden once its slide-aside has had a second to play.
                _lid.gameObject.SetActive(false);
            });
        }

        private void CheckRewardToGivePlayer(string content)
        {
            // Currency is only spawned as a collectible here, while furniture and cat upgrades are
            // also given through the item manager; other types give nothing and just hide the
            // icon.
            switch (RewardInstance.ItemType)
            {
                case ItemType.GenericCurrency:
                case ItemType.HC:
                case ItemType.SC:
                case ItemType.FC:
                    Debug.Log(RewardInstance.Quantity);
                    _collectibleManager.CreateCollectible(RewardInstance.Currency, RewardInstance.Quantity, _winningsIcon.transform.position);
                    break;
                case ItemType.Furniture:
                    Sprite furnitureSprite = _resourceManager.GetSpriteFromFurnitureID(RewardInstance.ItemID);
                    _collectibleManager.CreateCustomCollectible(furnitureSprite, _winningsIcon.transform.position, RewardInstance.Quantity);
                    _itemManager.GiveItem(RewardInstance);
                    break;
                case ItemType.CatUpgradeItem:
                    // The sprite loads asynchronously, so the collectible appears later while the
                    // item is given straight away.
                    _resourceManager.GetSpriteForInfoItemInstanceAsync(RewardInstance, delegate (Sprite catUpgradeItemSprite)
                    {
                        _collectibleManager.CreateRewardCollectible(RewardInstance.ItemID, catUpgradeItemSprite, _winningsIcon.transform.position, RewardInstance.Quantity);
                    });
                    _itemManager.GiveItem(RewardInstance);
                    break;
            }

            _winningsIcon.gameObject.SetActive(false);
        }
    }
}
