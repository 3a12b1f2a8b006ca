/*
 * Unity component for a kitten. Its factory creates the object and binds a KittenInstance, and
 * SetInstance then wires up the animator, the AI and the navigation agent. Pointer drags move the
 * kitten: starting a drag interrupts the AI, each drag step jumps it to the pointer, and releasing
 * it over a customer asks that customer to start a kitten interaction. DragEnabled gates all three
 * drag handlers. ForceEndDrag turns it off and interrupts the AI unless an interaction is in
 * progress.
 */
using CatCafe.AI;
using CatCafe.Animators;
using CatCafe.Behaviours.EntityGroups;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Random = UnityEngine.Random;

namespace CatCafe.Behaviours
{
    public class KittenBehaviour : CatBehaviour
    {
        public new class Factory : Factory<KittenBehaviour>
        {
            public KittenBehaviour Create(KittenInstance kittenInstance)
            {
                // Zenject injects Initialise during Create, so the AI factory is ready before
                // SetInstance uses it.
                KittenBehaviour newKittenBehaviour = Create();
                newKittenBehaviour.SetInstance(kittenInstance);
                return newKittenBehaviour;
            }
        }

        private KittenAI.Factory _kittenAiFactory;
        
        public bool DragEnabled = true;

        [Inject]
        public void Initialise(KittenAI.Factory kittenAiFactory)
        {
            _kittenAiFactory = kittenAiFactory;
        }
        
        public virtual void SetInstance(KittenInstance catInstance)
        {
            _dataManager.CatsDB.GetByID(catInstance.ItemID);
            
            ItemInstance = catInstance;
            catInstance.SetBehaviour(this);
            
            // The animator must be set up before the AI is created, because the AI factory
            // receives it.
            _animator = transform.SearchForNamedChild<KittenAnimator>("KittenRenderer");
            _animator.SetupAnimator("04");
            _animator.ItemInstance = catInstance;

            AI = _kittenAiFactory.Create(_animator as KittenAnimator, this);
            NavigationAgent = GetComponent<Navigation.NavigationAgent>();
            
            // Registration is the last step, after the AI and navigation agent exist.
            _startableManager.RegisterForStartup(this);
        }

        protected override void Awake()
        {
            base.Awake();
            
            // kittens still use run movement type
            MovementTypesToSpeeds[MovementType.Run] = 1f;
        }


        public override void OnDrag(PointerEventData data)
        {
            if (DragEnabled)
            {
                IsDragging = true;
                // Screen-space pointer position is converted to world space with the main camera.
                Vector3 touchPoint = Camera.main.ScreenToWorldPoint(data.position);
                JumpToPoint(touchPoint);
            }
        }

        public override void OnBeginDrag(PointerEventData data)
        {
            if (!DragEnabled)
            {
                return;
            }
            
            // Interrupting the AI makes the next decision see IsDragging and choose Disabled,
            // unless the retreat check takes priority.
            IsDragging = true;
            (AI as KittenAI).FullInterrupt();
        }

        public override void OnEndDrag(PointerEventData data)
        {
            if (!DragEnabled)
            {
                return;
            }
            
            IsDragging = false;

            CustomerBehaviour customerBehaviour = null;

            bool foundCustomer = false;
            // The search radius is the kitten's own circle collider radius, and the first collider
            // tagged Customer wins.
            foreach (Collider2D col in Physics2D.OverlapCircleAll(transform.position, GetComponent<CircleCollider2D>().radius))
            {
                if (col.CompareTag("Customer"))
                {
                    customerBehaviour = col.GetComponent<CustomerBehaviour>();

                    foundCustomer = true;
                    break;
                }
            }

            if (foundCustomer && customerBehaviour != null)
            {
                ((CustomerAI)customerBehaviour.AI).TryStartKittenInteraction((KittenInstance)ItemInstance);
            }
        }

        private void OnMouseDown()
        {
        }

        public void ForceEndDrag()
        {
            DragEnabled = false;

            // When an interaction is running, the AI is left alone so the interaction coroutine
            // can finish.
            if ((AI as CatAI).InteractionInstance == null)
            {
                (AI as CatAI).AIInterrupt();
            }
        }
    }
}
