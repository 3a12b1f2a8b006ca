/*
 * Button handler that only sets MinigameManager.StopMinigames to true. Nothing here sets it back,
 * and what the flag stops depends on the manager.
 */
using UnityEngine;
using Zenject;
using CatCafe.Managers;

namespace CatCafe.UI.UIButton
{
    public class StopMinigamesButton : MonoBehaviour
    {
        private MinigameManager _minigameManager;

        [Inject]
        private void Initialise(MinigameManager minigameManager)
        {
            _minigameManager = minigameManager;
        }

        public void MakeStopMinigames()
        {
            _minigameManager.StopMinigames = true;
        }
    }
}
