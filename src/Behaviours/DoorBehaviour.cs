/*
 * Builds a DoorAI on Start, hands it the child DoorAnimator and gives that animator the sprite
 * shown when the door is open.
 */
using CatCafe.Animators;
using CatCafe.AI;
using CatCafe.Behaviours;
using UnityEngine;

namespace CatCafe.Behaviours
{
    public class DoorBehaviour : BehaviourBase
    {

        public Sprite OpenSprite;

        protected override void Start()
        {
            var doorAI = new DoorAI();
            AI = doorAI;

            var animator = GetComponentInChildren<DoorAnimator>();
            doorAI.Animator = animator;

            animator.SetOpenDoorSprite(OpenSprite);
        }
    }
}
