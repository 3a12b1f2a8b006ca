/*
 * Base popup that holds the managers injected by Zenject for subclasses and provides shared show
 * and hide animations. Showing scales the object up from a tenth of full size with a swoosh sound;
 * hiding, when active, shrinks it to nothing and calls HideMenu once the tween ends.
 */
using CatCafe.Enums;
using CatCafe.Localization;
using CatCafe.Managers;
using DG.Tweening;
using UnityEngine;
using Zenject;

namespace CatCafe.UI.ToolTip
{
    public class Tooltip : UIBehaviour
    {

        #region vars

        protected ResourceManager _resourceManager;
        protected InputBlockerManager _inputBlockerManager;
        protected ItemSelectionScrollViewManager _scrollViewManager;
        protected InventoryManager _inventoryManager;
        protected WorldManager _worldManager;
        protected AudioManager _audioManager;
        protected LocalizationManager _localizationManager;
        protected DataManager _dataManager;
        #endregion
        
        /// <summary>
        /// Zenject fills these fields on injection; subclasses such as CurrencyTooltip need them
        /// set before they show content.
        /// </summary>
        [Inject]
        protected void Initialize(ResourceManager resourceManager, InputBlockerManager inputBlockerManager, ItemSelectionScrollViewManager scrollViewManager, InventoryManager inventoryManager, WorldManager worldManager, AudioManager audioManager, LocalizationManager localizationManager, DataManager dataManager)
        {
            _resourceManager = resourceManager;
            _inputBlockerManager = inputBlockerManager;
            _scrollViewManager = scrollViewManager;
            _inventoryManager = inventoryManager;
            _worldManager = worldManager;
            _audioManager = audioManager;
            _localizationManager = localizationManager;
            _dataManager = dataManager;
        }

        public virtual void ShowTooltip(Vector2 position)
        {
            transform.position = position;
            DoShowTooltipEffect();
        }

        /// <summary>
        /// Starts at a tenth of full size and tweens to full size over 0.3 s with an OutBack
        /// overshoot, after playing the swoosh-in sound.
        /// </summary>
        public void DoShowTooltipEffect()
        {
            gameObject.transform.localScale = new Vector3(.1f, .1f);
            _audioManager.PlaySFX(AudioEvent.SwooshIn);

            DOTween.Sequence()
                .Append(gameObject.transform.DOScale(1, 0.3f).SetEase(Ease.OutBack));
        }

        public void DoHideTooltipEffect()
        {
            // Does nothing when IsActive is false; otherwise HideMenu runs only after the 0.3 s
            // shrink finishes.
            if (IsActive)
            {
                _audioManager.PlaySFX(AudioEvent.SwooshOut);
                gameObject.transform.DOScale(0, 0.3f).SetEase(Ease.InBack)
                    .OnComplete(() => HideMenu());
            }
        }
    }
}
