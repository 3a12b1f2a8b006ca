/*
 * Runs a mess-cleaning minigame whose whole state is a read-only slider. AddCleanPoints resets the
 * base class's last-progress time, adds to the slider, copies the filled fraction into
 * CurrentProgress, and exits with a reward once the slider is full.
 */
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.Minigame
{
    public class MinigameCleanHairball : MinigameBase
    {
        public class Factory : Zenject.Factory<MinigameCleanHairball>
        {
            // does not need to create using injection, so uses base version.
        }

        private Slider _cleanSlider;
        private float cleanRatio = 0;

        [Inject]
        public void Initialise()
        {
            _cleanSlider = GetComponentInChildren<Slider>(true);
        }

        private void Start()
        {
            TitleText = "Oh Dear...";
            // The player cannot drag the bar, so AddCleanPoints is the only thing that moves it.
            _cleanSlider.interactable = false;
            _cleanSlider.value = 0;
            SoftGuidenceText = "Clean away the mess with your finger";
        }

        public void AddCleanPoints(float points)
        {
            _timeSinceLastProgress = _timeManager.GetTime();
            // The Slider clamps at maxValue. For example, with a max of 10, 9 plus 3 becomes 10,
            // the ratio becomes 1 and the game exits.
            _cleanSlider.value += points;
            cleanRatio = _cleanSlider.value / _cleanSlider.maxValue;
            CurrentProgress = cleanRatio;
            checkForWin();
        }

        private void checkForWin()
        {
            if (_cleanSlider.value >= _cleanSlider.maxValue)
                ExitMinigame(true);
        }

        /// <summary>
        /// Returns the ratio from the latest AddCleanPoints call, or 0 before any points arrive.
        /// </summary>
        public float getCleanRatio()
        {
            return cleanRatio;
        }
    }
}
