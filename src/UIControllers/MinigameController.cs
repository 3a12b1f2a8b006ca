/*
 * Minigame menu controller. It registers the injected MinigameContainer as the menu's UI behaviour
 * and passes the three ShowMenu overloads for a customer, a cat or an initiator straight to
 * UIMenuController. Ending a minigame is left to the container.
 */
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Localization;
using CatCafe.UI.Minigame;
using UnityEngine;
using Zenject;

namespace CatCafe.UIControllers
{
    public class MinigameController : UIMenuController
    {
        private MinigameContainer _minigameContainer;
        /// <summary>
        /// The container is registered as the menu's behaviour as soon as it is injected.
        /// </summary>
        [Inject]
        public void Initialise(MinigameContainer minigameContainer)
        {
            _minigameContainer = minigameContainer;
            SetUIBehaviour(_minigameContainer);
        }

        public override void ShowMenu(CustomerInstance customer, MinigameType type)
        {
            base.ShowMenu(customer, type);
        }

        public override void ShowMenu(CatInstance cat, MinigameType type)
        {
            base.ShowMenu(cat, type);
        }
        
        public override void ShowMenu(MinigameInitiatorInstance minigameInitiator)
        {
            base.ShowMenu(minigameInitiator);
        }

        /// <summary>
        /// Success ends with the container's success effect, reward and hide. KillNoReward only
        /// exits the minigame.
        /// </summary>
        public void GiveRewardAndKill()
        {
            _minigameContainer.SuccessEffectAndGiveRewardAndHide();
        }

        public void KillNoReward()
        {
	        _minigameContainer.ExitMinigame();
        }
    }
}
