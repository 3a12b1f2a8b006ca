/*
 * Slides a goal progress notification onto the screen, animates its fill bar from an old fraction
 * to a new one, holds it briefly and slides it away. TriggerAnimation is the entry point. It needs
 * SetGoalInstance called first and the AudioManager injected. It runs FullAnimation, which chains
 * AnimateIn, AnimateBar, a one-second pause and AnimateOut. The goal instance's RewardGiven and
 * RewardShown flags decide whether the slide-in plays. AnimateBar sets RewardShown once the bar
 * reaches full, so a completed goal does not slide in again.
 */
using System.Collections;
using System.Collections.Generic;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.Goal
{
    public class GoalNotificationContainer : UIBehaviour
    {
        [Header("Animation Variables")] 
        public float AnimationSpeed = 5.0f;
        /// <summary>
        /// Local Y positions used when sliding in and out; the current local X position is kept as
        /// it is.
        /// </summary>
        public float OnScreenPosition = 175f;
        public float OffScreenPosition = -175f;
        
        private Transform _barHolder;
        private Image _fillBar;
        private Image _fullBar;
        private AudioManager _audioManager;

        private GoalInstance _goalInstance;

        [Inject]
        public void Initialise(AudioManager audioManager)
        {
            _audioManager = audioManager;
        }
        
        private void Start()
        {
            FindAllReferences();
        }

        /// <summary>
        /// Resolves the bar images by child name. Both Start and ShowMenu call it, so the
        /// references exist even if ShowMenu runs before Start.
        /// </summary>
        public void FindAllReferences()
        {
            // Find the base gameobject
            _barHolder = gameObject.transform.SearchForNamedChild("BarHolder");
            
            // Find the necessary child gameobject components
            _fillBar = _barHolder.SearchForNamedChild<Image>("Fill");
            _fullBar = _barHolder.SearchForNamedChild<Image>("Full");
        }
        
        public override void ShowMenu()
        {
            base.ShowMenu();

            FindAllReferences();

            StopAllCoroutines();
            StartCoroutine(AnimateIn());
        }
        
        public void SetGoalInstance(GoalInstance goalInstance)
        {
            _goalInstance = goalInstance;
        }
        
        public void TriggerAnimation(float fillAmount, float oldFillAmount)
        {
            // Solo goals, and goals whose reward was already given, never show the notification.
            if (_goalInstance.SoloGoal || _goalInstance.RewardGiven)
                return;

            ShowMenu();
            
            // ShowMenu has just started its own AnimateIn coroutine. Stopping all coroutines here
            // leaves FullAnimation as the only running sequence, and FullAnimation does the
            // slide-in itself.
            StopAllCoroutines();
            StartCoroutine(FullAnimation(fillAmount, oldFillAmount));
        }

        private IEnumerator FullAnimation(float fillAmount, float oldFillAmount)
        {
            _fillBar.fillAmount = 0;
            // The bar starts from the previous fraction only while the current amount has not
            // passed the target amount; otherwise it fills from zero.
            if (_goalInstance.currentAmount <= _goalInstance.Amount)
            {
                _fillBar.fillAmount = oldFillAmount;
            }
            _fullBar.fillAmount = 0;

            yield return AnimateIn();
            yield return AnimateBar(fillAmount);
            yield return new WaitForSeconds(1.0f);
            yield return AnimateOut();
        }

        public IEnumerator AnimateIn()
        {
            if (_goalInstance != null && !_goalInstance.RewardGiven && !_goalInstance.RewardShown)
            {
                _audioManager.PlaySFX(AudioEvent.SlideInLong);
                transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
                transform.DOLocalMove(new Vector2(transform.localPosition.x, OnScreenPosition), 0.5f).
                    SetEase(Ease.OutBack);

                // Waits for the 0.5 second tweens, so the bar animation starts only after the
                // slide-in has finished.
                yield return new WaitForSeconds(0.5f);
            }

            // When the guard above fails nothing moves, and the coroutine just yields once.
            yield return 0;
        }

        private IEnumerator AnimateBar(float fillAmount)
        {
            if (fillAmount >= 1f)
            {
                // A fraction of 1 or more is clamped to a full bar; for example, 1.3 animates to
                // 1.
                yield return _fillBar.DOFillAmount(1f, 0.5f).WaitForCompletion();

                // Marking the reward as shown makes later AnimateIn calls skip the slide-in.
                _goalInstance.RewardShown = true;
                _fullBar.fillAmount = 1;
            }
            else
            {
                yield return _fillBar.DOFillAmount(fillAmount, 0.5f).WaitForCompletion();
                _fullBar.fillAmount = 0;
            }
        }
        
        public IEnumerator AnimateOut()
        {
            _audioManager.PlaySFX(AudioEvent.SlideOutLong);
            transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack);
            transform.DOLocalMove(new Vector2(transform.localPosition.x, OffScreenPosition), 0.5f).
                SetEase(Ease.InBack);
            
            yield return new WaitForSeconds(0.5f);
            
            // The menu is hidden only after the 0.5 second slide-out, so the tween stays visible
            // until it ends.
            HideMenu();
        }
    }
}
