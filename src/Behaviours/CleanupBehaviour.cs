/*
 * Declares an interactable whose tap handler does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using CatCafe.Managers;
using CatCafe.Enums;
using CatCafe.AI;
using CatCafe.Animators;
using CatCafe.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using Zenject;

namespace CatCafe.Behaviours
{
    public class CleanupBehaviour : InteractableBehaviour
    {
        /// <summary>
        /// Overrides the base tap handling with an empty body, so a tap starting here has no
        /// effect.
        /// </summary>
        public override void OnTapStart(PointerEventData data)
        {

        }
    }
}
