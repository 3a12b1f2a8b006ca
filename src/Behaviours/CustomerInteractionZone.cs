/*
 * Tells the parent customer's AI when a cat being dragged enters or leaves this trigger area, and
 * ignores cats that are not being dragged.
 */
using UnityEngine;
using CatCafe.AI;

namespace CatCafe.Behaviours
{
    public class CustomerInteractionZone : MonoBehaviour
    {
        private CustomerAI _customerAI;

        void Start()
        {
            // Start needs a CustomerBehaviour on this object or a parent, and its AI must be a
            // CustomerAI or the cast throws.
            _customerAI = (CustomerAI)transform.GetComponentInParent<CustomerBehaviour>().AI;
        }

        void OnTriggerEnter2D(Collider2D collider)
        {
            if (collider.CompareTag("Cat") && collider.GetComponent<CatBehaviour>().IsDragging)
            {
                _customerAI.DraggingCatEnteredBoundaries();
            }
        }

        void OnTriggerExit2D(Collider2D collider)
        {
            if (collider.CompareTag("Cat") && collider.GetComponent<CatBehaviour>().IsDragging)
            {
                _customerAI.DraggingCatLeftBoundaries();
            }
        }
    }
}
