/*
 * Abstract base for the AI of a behaviour-driven actor. It holds the behaviour, a renderer and a
 * thought bubble, and gives subclasses empty virtual hooks to override: ticking, reaching a
 * target, animation completion, minigames and collectible taps. Release drops the behaviour and
 * bubble references.
 */
using CatCafe.Animators;
using CatCafe.Behaviours;
using UnityEngine;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using Spine.Unity;
using Zenject;

namespace CatCafe.AI
{
    public abstract class AIBase
    {
        public BehaviourBase Behaviour;
        public IRenderer Animator;
        public ThoughtBubbleBase BehaviourThoughtBubble;
        protected bool _isMovingToInteract = false;

        public virtual void Tick(float deltaTime)
        {
            // Once Release has cleared Behaviour, ticking does nothing.
            if (Behaviour == null)
            {
                return;
            }
        }

        public virtual void BehaviourHasReachedTarget()
        {
        }

        public virtual void HandleAnimationComplete(string animationName)
        {
        }

        public virtual void DisplayThoughtBubble()
        {
            // The bubble is moved to the behaviour's current position before it is asked to show,
            // so it appears at the right spot; TryShow can still leave it hidden.
            BehaviourThoughtBubble.JumpToPoint(Behaviour.transform.position);  
            BehaviourThoughtBubble.TryShow();
        }

        public void HideThoughtBubble()
        {
            BehaviourThoughtBubble.Hide();
        }

        public virtual void Unsubscribe()
        {
        }

        public virtual void SetMinigamesEnabled(bool enabled)
        {
        }

        public virtual void HandleCollectibleChildTapped()
        {
        }

        public virtual void Release()
        {
            Behaviour = null;
            BehaviourThoughtBubble = null;       
        }
    }
}
