/*
 * Drives the delivery menu. It hands the DeliveryContainer to the base controller and runs its
 * slide-in and slide-out coroutines on show and hide. It also opens the reward panel whenever the
 * delivery manager reports an earned or free delivery opened, holding that delivery in
 * CurrentDeliveryReward until HideRewards clears it.
 */
using UnityEngine;
using CatCafe.Events;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.Delivery;
using Zenject;

namespace CatCafe.UIControllers
{
    public class DeliveryController : UIMenuController
    {
        private DeliveryContainer _deliveryContainer;
        private DeliveryRewardContainer _deliveryRewardContainer;
        public DeliveryInstance CurrentDeliveryReward { get; private set; }
        public bool RewardsShowing { get { return CurrentDeliveryReward != null;} }
        public delegate void RewardPanelClosed();
        public RewardPanelClosed OnRewardPanelClosed;
        private DeliveryManager _deliveryManager;


        [Inject]
        public void Initialise(DeliveryContainer deliveryContainer, BackButtonManager backButtonManager, DeliveryManager deliveryManager, DeliveryRewardContainer deliveryRewardContainer)
        {
            _deliveryContainer = deliveryContainer;
            SetUIBehaviour(_deliveryContainer);
            _deliveryManager = deliveryManager;
            _deliveryRewardContainer = deliveryRewardContainer;
            _deliveryManager.OnEarnedDeliveryOpened += _deliveryManager_OnDeliveryOpened;
            _deliveryManager.OnFreeDeliveryOpened += _deliveryManager_OnDeliveryOpened;
        }

        private void _deliveryManager_OnDeliveryOpened(object sender, DeliveryEventArgs e)
        {
            ShowRewards(e);
        }

        void OnDestroy()
        {
            // Both subscriptions from Initialise are removed here.
            _deliveryManager.OnEarnedDeliveryOpened -= _deliveryManager_OnDeliveryOpened;
            _deliveryManager.OnFreeDeliveryOpened -= _deliveryManager_OnDeliveryOpened;
        }

        public override void ShowMenu()
        {
            base.ShowMenu();
            _deliveryContainer.UpdateHappyHint();
            // Stopping first cancels a running slide-out, so its delayed Hide cannot close the
            // menu that is being shown.
            _deliveryContainer.StopAllCoroutines();
            _deliveryContainer.StartCoroutine(_deliveryContainer.AnimateIn());

        }

        public override void HideMenu()
        {
            // Coroutines cannot start on an inactive GameObject; the real hide comes later, when
            // AnimateOut calls Hide.
            if (IsShowing && _deliveryContainer.gameObject.activeSelf)
            {
                _deliveryContainer.StopAllCoroutines();
                _deliveryContainer.StartCoroutine(_deliveryContainer.AnimateOut(this));
            }
        }

        public void ShowRewards(DeliveryEventArgs deliveryArgs)
        {

            CurrentDeliveryReward = deliveryArgs.DeliveryInstance;
            _deliveryRewardContainer.Show(deliveryArgs);
            
        }

        public void HideRewards()
        {
            _deliveryRewardContainer.Hide();
            CurrentDeliveryReward = null;
            // The reward is cleared before listeners run, so RewardsShowing is already false when
            // they are called.
            OnRewardPanelClosed?.Invoke();
        }

        /// <summary>
        /// Called at the end of AnimateOut; it goes straight to the base HideMenu so the slide-out
        /// does not start again.
        /// </summary>
        public override void Hide()
        {
            base.HideMenu();
        }
    }
}
