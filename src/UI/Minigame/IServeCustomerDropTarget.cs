using UnityEngine;

namespace CatCafe.UI.Minigame
{
    /// <summary>
    /// The container of a serve-the-customer minigame (cup, bowl, plate...) that ingredients are
    /// dropped onto.
    /// </summary>
    public interface IServeCustomerDropTarget
    {
        void BeginMinigame();

        /// <summary>
        /// Called with the collider of the draggable dropped onto this target.
        /// </summary>
        void ManageCollision(Collider2D other);
    }
}
