/*
 * Runs the kitten event HUD: a progress bar and a button that slide between a resting position and
 * a shown position, plus an optional countdown label. ShowBarAndFill slides both out and animates
 * the bar to the player's kitten currency divided by the configured target. If the bar is still
 * short of full it slides both back; if full, it keeps the button out with the "active" sprite.
 * Spending kitten currency down to zero empties the bar at once. All motion runs as coroutines on
 * this object, so stopping all of them also stops any countdown, which ShowBarAndFill restarts.
 */
using System;
using System.Collections;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using Runaway.Extensions;
using CatCafe.UI.Effects;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.KittenEvent
{
    public class KittenEventContainer : UIBehaviour
    {
        private InventoryManager _inventoryManager;
        private WorldManager _worldManager;
        private TimeManager _timeManager;
        private ResourceManager _resourceManager;
        private DataManager _dataManager;
        private AudioManager _audioManager;
        
        private Transform _kittenEventHUD;

        private AnimatedProgressBar _kittenEventProgressBar;
        public GameObject KittenEventButtonHolder;
        private Text _timerText;
        private Coroutine _countdownCoroutine;
        /// <summary>
        /// Kept so that a countdown stopped by StopAllCoroutines can be restarted toward the same
        /// end time.
        /// </summary>
        private DateTime _countdownEndTime;

        private Vector3 _startingPosition;
        /// <summary>
        /// Set once in Initialise as the starting position plus (MoveDistanceX, MoveDistanceY).
        /// With the defaults that is 100 units left, and later changes to the distances have no
        /// effect.
        /// </summary>
        private Vector3 _targetPosition;
        /// <summary>
        /// The bar's own local offset, added to both slide targets so the bar keeps its position
        /// relative to the button.
        /// </summary>
        private Vector3 _barOffset;
        public float animationSpeed = 5;
        public float fillSpeed = 1f;

        public float MoveDistanceX = -100f;
        public float MoveDistanceY = 0f;

        [Inject]
        public void Initialise(InventoryManager inventoryManager, WorldManager worldManager, TimeManager timeManager,
            ResourceManager resourceManager, DataManager dataManager, AudioManager audioManager)
        {
            _worldManager = worldManager;
            _inventoryManager = inventoryManager;
            _timeManager = timeManager;
            _resourceManager = resourceManager;
            _dataManager = dataManager;
            _audioManager = audioManager;
            _inventoryManager.OnCurrencyModified += HandleKittenCurrencyModified;
            
            _kittenEventHUD = transform.SearchForNamedChild("KittenEventHUD");
            _kittenEventProgressBar = _kittenEventHUD.SearchForNamedChild<AnimatedProgressBar>("KittenEventBarHolder");
            KittenEventButtonHolder = _kittenEventHUD.SearchForNamedChild("KittenEventButton").gameObject;

            _startingPosition = transform.localPosition;
            _targetPosition = transform.localPosition + new Vector3(MoveDistanceX, MoveDistanceY, 0);
            _barOffset = _kittenEventProgressBar.transform.localPosition;
        }

        public void GameStarted()
        {
            // Fill is currency over target: 30 of 100 gives 0.3. At or above the target, the
            // button gets the active sprite and slides out at once.
            int target = _dataManager.MiscConfigDB.Items[0].KittenModeTarget;
            _kittenEventProgressBar.StaticBar.fillAmount = (float) _worldManager.GetInventory().KittenCurrency / target;
            // The countdown label is first found here, so StartTimer must not run before
            // GameStarted.
            _timerText = KittenEventButtonHolder.GetComponentInChildren<Text>();
            if (_worldManager.GetInventory().KittenCurrency >= target)
            {
                KittenEventButtonHolder.GetComponent<Image>().sprite =
                    _resourceManager.GetSpriteFromEnum(IconSpriteType.KittenEventActive);
                    StartCoroutine(RunMoveKittenButton(_targetPosition));
            }
        }

        #region Show Effect

        private void HandleKittenCurrencyModified(TransactionReceiptInstance transactionReceipt)
        {
            // Only a kitten currency change that leaves the balance at exactly zero empties the
            // bar; other changes leave it alone.
            if (transactionReceipt.TransactionInstance.Currency == Currency.KittenCurrency && _worldManager.GetInventory().KittenCurrency == 0)
            {
                EmptyBar();
            }
        }

        private void EmptyBar()
        {
            // Stopping every coroutine halts any running fill or slide, and SkipAnimation then
            // sets the fill straight to 0.
            StopAllCoroutines();
            _kittenEventProgressBar.SkipAnimation(0);
        }

        public void ShowBarAndFill(long amount)
        {
            // Restarting stops every coroutine on this object, including button slides; a running
            // countdown is started again against the same end time.
            StopAllCoroutines();
            // If the end time has already passed, the restarted countdown exits without touching
            // the label.
            if (_countdownCoroutine != null)
            {
                _countdownCoroutine = StartCoroutine(EventCountdown(_countdownEndTime));
            }
            StartCoroutine(ShowKittenBarAndFillCoroutine(amount));
        }

        private IEnumerator ShowKittenBarAndFillCoroutine(long amount)
        {
            int kittenEventTarget = _dataManager.MiscConfigDB.Items[0].KittenModeTarget;
            KittenEventButtonHolder.GetComponent<Image>().sprite =
                _resourceManager.GetSpriteFromEnum(IconSpriteType.KittenEventNormal);
            StartCoroutine(RunMoveKittenButton(_targetPosition));
            yield return ShowKittenEventBar();
            float initialFillAmount = _kittenEventProgressBar.StaticBar.fillAmount;
            // With 150 kitten currency and a target of 100, the target fill is 1.5. The progress
            // bar then skips the tween and shows its green bar, and the else branch below keeps
            // the button out.
            var targetFillAmount = _worldManager.GetInventory().KittenCurrency / (float) kittenEventTarget;
            yield return _kittenEventProgressBar.AnimateProgressBarOverTime(initialFillAmount, targetFillAmount, 1f);
            // A short pause keeps the final fill on screen before the slide back starts.
            yield return new WaitForSeconds(0.5f);
            if (targetFillAmount < 1)
            {
                // The button slide runs on its own, while the bar slide is awaited, so both move
                // back together.
                StartCoroutine(RunMoveKittenButton(_startingPosition));
                KittenEventButtonHolder.GetComponent<Image>().sprite =
                    _resourceManager.GetSpriteFromEnum(IconSpriteType.KittenEventNormal);
                yield return HideKittenEventBar();
            }
            else
            {
                KittenEventButtonHolder.GetComponent<Image>().sprite =
                    _resourceManager.GetSpriteFromEnum(IconSpriteType.KittenEventActive);
                yield return HideKittenEventBar();
            }
        }

        public IEnumerator ShowKittenEventBar()
        {
            _audioManager.PlaySFX(AudioEvent.SwooshIn);
            yield return StartCoroutine(RunMoveKittenBar(_targetPosition));
        }

        public IEnumerator HideKittenEventBar()
        {
            _audioManager.PlaySFX(AudioEvent.SwooshOut);
            yield return StartCoroutine(RunMoveKittenBar(_startingPosition));
        }

        public void ShowKittenEventButton()
        {
            StartCoroutine(RunMoveKittenButton(_targetPosition));
        }

        public void HideKittenEventButton()
        {
            StartCoroutine(RunMoveKittenButton(_startingPosition));
        }

        public void StartTimer(TimeSpan time)
        {
            DateTime endTime = _timeManager.GetTime() + time;
            _countdownEndTime = endTime;
            _countdownCoroutine = StartCoroutine(EventCountdown(endTime));
        }

        private IEnumerator EventCountdown(DateTime endTime)
        {
            // Each frame recomputes the remaining time from the clock. The last pass can write a
            // zero or negative span to the label before the loop ends.
            TimeSpan timeToTake = endTime - _timeManager.GetTime();
            while (timeToTake > TimeSpan.Zero)
            {
                timeToTake = endTime - _timeManager.GetTime();
                _timerText.text = TimeManager.GetFriendlyTimeString(timeToTake, true);
                yield return 0;
            }
        }

        /// <summary>
        /// Moves the button by at most animationSpeed × deltaTime per frame. With the defaults, a
        /// 100-unit trip at speed 5 takes about 20 seconds. Arrival is checked against the position
        /// before the move, so the loop runs one extra frame after reaching the target.
        /// </summary>
        private IEnumerator RunMoveKittenButton(Vector3 targetPosition)
        {
            bool hasArrived = false;

            while (!hasArrived)
            {
                Vector3 newPos = Vector3.MoveTowards(KittenEventButtonHolder.transform.localPosition,
                    targetPosition, animationSpeed * Time.deltaTime);
                hasArrived = (targetPosition - KittenEventButtonHolder.transform.localPosition).magnitude < float.Epsilon;
                KittenEventButtonHolder.transform.localPosition = newPos;
                yield return null;
            }
            Debug.Log ("Done moving Kitten button");
        }

        /// <summary>
        /// Works like RunMoveKittenButton, but aims at the target plus the bar's starting offset.
        /// </summary>
        private IEnumerator RunMoveKittenBar(Vector3 targetPosition)
        {
            bool hasArrived = false;

            while (!hasArrived)
            {
                Vector3 newPos = Vector3.MoveTowards(_kittenEventProgressBar.transform.localPosition,
                    targetPosition + _barOffset, animationSpeed * Time.deltaTime);
                hasArrived = (targetPosition + _barOffset - _kittenEventProgressBar.transform.localPosition).magnitude < float.Epsilon;
                _kittenEventProgressBar.transform.localPosition = newPos;
                yield return null;
            }
        }

        #endregion Show Effect
    }
}
