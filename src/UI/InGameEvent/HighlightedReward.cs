/*
 * Shows one preview icon for a highlighted event reward: a sprite, plus an overlay that marks the
 * reward as earned. The injected Initialize finds both children and starts with the overlay
 * hidden. The nested factory creates an instance and parents it under a given transform.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Runaway.Extensions;
using DG.Tweening;
using CatCafe.UI.InputBlocking;
using CatCafe.Managers;
using CatCafe.Enums;
using CatCafe.Data;


namespace CatCafe.UI.InGameEvent
{
    public class HighlightedReward : MonoBehaviour
    {
        private Image RewardImage;
        private Transform _overlay;

        // Setup after its creation
        [Inject]
        public void Initialize()
        {
            GetReferences();
            SetRewardEarned(false);
        }

        public void GetReferences()
        {
            RewardImage = this.transform.SearchForNamedChild<Image>("RewardImage");
            _overlay = this.transform.SearchForNamedChild("Overlay");
        }

        public void SetRewardImage(Sprite newSprite)
        {
            RewardImage.sprite = newSprite;
        }

        public void SetRewardEarned(bool rewardEarned)
        {
            _overlay.gameObject.SetActive(rewardEarned);
        }

        public class Factory : Factory<HighlightedReward>
        {
            public HighlightedReward Create(Transform parentTransform)
            {
                var rewardItem = base.Create();
                // Passing false keeps the local position, rotation and scale relative to the new
                // parent instead of keeping the world placement.
                rewardItem.transform.SetParent(parentTransform, false);

                return rewardItem;
            }
        }

    }

}
