/*
 * Tests a point against the FurnitureRuleArea children collected in Awake, answering allowed
 * types, containment and a per-area flag. Since it runs in edit mode, OnValidate re-collects the
 * areas and forwards the DrawBounds toggle to each when the inspector changes.
 */
using UnityEngine;
using System.Collections.Generic;
using CatCafe.Enums;

namespace CatCafe.Behaviours
{
    [ExecuteInEditMode]
    public class FurnitureBounds : MonoBehaviour
    {
        #region Private Fields
        private FurnitureRuleArea[] _fras;
        #endregion

        #region Public Fields

        public bool DrawBounds;

        #endregion

        #region Unity Methods
        public void Awake()
        {
            _fras = GetComponentsInChildren<FurnitureRuleArea>();
        }

        public void OnValidate()
        {
            _fras = GetComponentsInChildren<FurnitureRuleArea>();

            foreach (FurnitureRuleArea t in _fras)
            {
                t.SetDrawBounds(DrawBounds);
            }
        }
        #endregion
        #region Public Methods
        public List<FurnitureType> GetValidFurnitureTypes(Vector2 point)
        {
            // Areas are checked in hierarchy order, so where areas overlap the first one
            // containing the point decides the list.
            foreach (FurnitureRuleArea fra in _fras)
            {
                if (fra.IsPointInBounds(point))
                {
                    return fra.GetValidFurnitureTypes();
                }
            }
            // A point outside every area gets an empty list rather than null.
            return new List<FurnitureType>();
        }

        public bool IsPointInBounds(Vector2 point)
        {
            foreach (FurnitureRuleArea fra in _fras)
            {
                if (fra.IsPointInBounds(point))
                {
                    return true;
                }
            }
            return false;
        }

        public bool GetIsJeffRow(Vector2 point)
        {
            foreach (FurnitureRuleArea fra in _fras)
            {
                // Unflagged areas are skipped even when they contain the point, so an overlapping
                // flagged area later in the array is still found.
                if (fra.JeffRow && fra.IsPointInBounds(point))
                {
                    return fra.JeffRow;
                }
            }
            return false;
        }
        #endregion
    }
}
