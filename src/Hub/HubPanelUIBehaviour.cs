/*
 * Runs the hub panel: a goals view and a news view switched by two tab images, a badge on the news
 * tab, and a vertical slide in and out. Zenject injection finds the views and tab images among the
 * children and subscribes to the news manager's new-story event, which lights the badge. Awake
 * then builds the tab list from those images and starts on the goals tab. ShowMenu and HideMenu
 * guard on IsActive and share one coroutine slot, so each cancels the other's pending slide.
 */
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.UI;
using CatCafe.UI.Goal;
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.Hub
{
    public class HubPanelUIBehaviour : UIBehaviour
    {
        public float OffScreenScale = 0;
        public float OnScreenScale = 1f;
        public float OnScreenPosition = 90f;
        public float OffScreenPosition = -1050f;
        
        public NewsView NewsView;
        public GoalView GoalView;
        
        private Image _newsTab;
        private Image _newsAttentionIcon;
        private Image _goalsTab;

        private System.Collections.Generic.List<Image> _tabs;

        private AudioManager _audioManager;
        private NewsManager _newsManager;
        
        [Inject]
        private void Initialize(AudioManager audioManager, NewsManager newsManager)
        {
            _audioManager = audioManager;
            _newsManager = newsManager;
            // The true argument also finds views that sit on inactive objects.
            GoalView = GetComponentInChildren<GoalView>(true);
            NewsView = GetComponentInChildren<NewsView>(true);
            _newsTab = transform.SearchForNamedChild<Image>("NewsTab");
            _goalsTab = transform.SearchForNamedChild<Image>("GoalTab");
            _newsAttentionIcon = transform.SearchForNamedChild<Image>("NewsTabAttentionBadge");
            // The badge starts hidden until a new story is reported.
            _newsAttentionIcon.gameObject.SetActive(false);
            
            _newsManager.OnNewNewsStoryFound += ShowNewsAttentionIcon;
        }

        private void Awake()
        {
            // Depends on injection having run first, because the tab images are only assigned in
            // Initialize.
            _tabs = new System.Collections.Generic.List<Image>
            {
                _newsTab,
                _goalsTab
            };
            
            DeselectAllTabs();
            SelectTab(_goalsTab);
        }

        public override void ShowMenu()
        {
            if (IsActive)
            {
                return;
            }

            base.ShowMenu();

            // Stopping coroutines cancels a pending AnimateOut, which would otherwise call
            // base.HideMenu after the panel has reopened.
            StopAllCoroutines();
            StartCoroutine(AnimateIn());
            
            NewsView.CheckNewsImagesLoaded();
        }
        public void ShowGoalView()
        {
            SelectTab(_goalsTab);
            DeselectTab(_newsTab);
            GoalView.SetGoalViewActive(true);
            NewsView.SetNewsViewActive(false);
        }

        public void ShowNewsView()
        {
            SelectTab(_newsTab);
            DeselectTab(_goalsTab);
            // Opening news clears the badge; only a later new-story event shows it again.
            _newsAttentionIcon.gameObject.SetActive(false);
            GoalView.SetGoalViewActive(false);
            NewsView.SetNewsViewActive(true);
        }

        public void ShowNewsAttentionIcon(System.DateTime dateTime)
        {
            _newsAttentionIcon.gameObject.SetActive(true);
        }

        public void DeselectAllTabs()
        {
            foreach (var tab in _tabs)
                DeselectTab(tab);
        }

        /// <summary>
        /// Deselected tabs tint to 80% grey and drop 10 units, while SelectTab restores white and
        /// local Y 0; both tweens take 0.2 seconds.
        /// </summary>
        private void DeselectTab(Image tab)
        {
            tab.DOColor(new Color(0.8f, 0.8f, 0.8f), 0.2f);
            tab.rectTransform.DOLocalMoveY(-10f, 0.2f);
        }

        private void SelectTab(Image tab)
        {
            tab.DOColor(new Color(1f, 1f, 1f), 0.2f);
            tab.rectTransform.DOLocalMoveY(0f, 0.2f);
        }

        public override void HideMenu()
        {
            if (!IsActive)
            {
                return;
            }
            
            IsActive = false;

            if (!gameObject.activeSelf && IsActive)
            {
                gameObject.SetActive(true);
            }

            StopAllCoroutines();

            // Unity cannot start a coroutine on an inactive object, so the slide-out, and
            // base.HideMenu with it, runs only when the object is active.
            if (gameObject.activeSelf)
            {
                StartCoroutine(AnimateOut());
            }
        }

        public System.Collections.IEnumerator AnimateIn()
        {
            _audioManager.PlaySFX(AudioEvent.SlideInLong);
            // Snaps to the off-screen Y first so every slide starts from the same place, then
            // tweens to OnScreenPosition over half a second.
            transform.localPosition = new Vector2(transform.localPosition.x, OffScreenPosition);
            yield return transform.DOLocalMove(new Vector2(transform.localPosition.x, OnScreenPosition), .5f).SetEase(Ease.OutCirc);
        }

        public System.Collections.IEnumerator AnimateOut()
        {
            _audioManager.PlaySFX(AudioEvent.SlideOutLong);
            float animationDuration = .5f;
            transform.DOLocalMove(new Vector2(transform.localPosition.x, OffScreenPosition), animationDuration).SetEase(Ease.InCirc);
            // Waits for the tween's duration so the base hide runs only once the panel is off
            // screen.
            yield return new WaitForSeconds(animationDuration);
            base.HideMenu();
        }
    }
}
