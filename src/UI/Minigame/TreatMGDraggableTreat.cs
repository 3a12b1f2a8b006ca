/*
 * Holds a draggable treat image for the treat minigame and lets its colour be set.
 */
using UnityEngine;
using UnityEngine.UI;
using CatCafe.Behaviours;

namespace CatCafe.UI.Minigame
{
    public class TreatMGDraggableTreat : InteractableBehaviour
    {
        private Image _treatImage = null;
        public MinigameGiveCatTreat Manager;

        void Awake()
        {
            // SetTreatImageColor relies on this cached Image, so it works only after Awake has
            // run.
            _treatImage = GetComponent<Image>();
        }

        public void SetTreatImageColor(Color color)
        {
            _treatImage.color = color;
        }
    }
}
