/*
 * Creates thought bubbles through the injected Zenject factories and dresses them. Icons come from
 * ResourceManager, looked up either by enum or by cat portrait. Traits and alert state are passed
 * straight to the bubble. Callers create a bubble first and then call the setters on it. Nothing
 * is stored here, so each call acts only on the bubble passed in.
 */
using CatCafe.Behaviours;
using CatCafe.Enums;
using CatCafe.Data;
using DG.Tweening;
using UnityEngine;
using Zenject;
using CatCafe.Instances;
using CatCafe.UI;
using CatCafe;
using CatCafe.Managers;
using CatCafe.UI.Panel;
using CatCafe.UIControllers;
using UnityEngine.UI;
using CatCafe.Interfaces;
using Runaway;
using CatCafe.Managers.UnityTaskManager;

namespace CatCafe.Managers
{
    public class ThoughtBubbleManager
    {
        ThoughtBubble.Factory  _thoughtBubbleFactory;
        VIPThoughtBubble.Factory _VIPThoughtBubbleFactory;
        ResourceManager _resourceManager;

        [Inject]
        void Initialise(ThoughtBubble.Factory  thoughtBubbleFactory, VIPThoughtBubble.Factory  VIPThoughtBubbleFactory, ResourceManager resourceManager)
        {
            _thoughtBubbleFactory = thoughtBubbleFactory;
            _VIPThoughtBubbleFactory = VIPThoughtBubbleFactory;
            _resourceManager = resourceManager;
        }

        public ThoughtBubble CreateEmptyThoughtBubble(BehaviourBase behaviour)
        {
            // Each call makes a new bubble bound to the given behaviour, and the caller keeps the
            // returned instance.
            ThoughtBubble bubble = _thoughtBubbleFactory.Create(behaviour);
            return bubble;
        }

        public VIPThoughtBubble CreateVIPThoughtBubble(BehaviourBase behaviour)
        {
            VIPThoughtBubble bubble = _VIPThoughtBubbleFactory.Create(behaviour);
            return bubble;
        }

        public void SetIconForThoughtBubble(ThoughtBubble bubble,IconSpriteType icon)
        {
            Sprite iconSprite = _resourceManager.GetSpriteFromEnum(icon);
            bubble.SetAttentionIcon(iconSprite);
        }

        public void SetupTraitsForThoughtBubble(ThoughtBubbleBase bubble, CatTrait[] traits, Color colour)
        {
            bubble.SetupTraits(traits, colour);
        }

        public void SetThoughtBubbleAlert(ThoughtBubbleBase thoughtBubble)
        {
            thoughtBubble.SetAlert(true);
        }

        /// <summary>
        /// Uses the cat's portrait as the attention icon and passes two fixed Vector2 values
        /// through to SetAttentionIcon.
        /// </summary>
        public void SetSpecificCatForThoughtBubble( ThoughtBubble bubble, string catID)
        {
            bubble.SetAttentionIcon(_resourceManager.GetSpriteFromCatPortrait(catID), new Vector2(0.4f, 0.4f), new Vector2(0f, 0f));
        }
    }
}
