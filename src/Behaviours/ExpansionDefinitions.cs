/*
 * Caches the child ExpansionArea components once in Awake and looks them up by ID, so areas added
 * after Awake are not seen.
 */
using UnityEngine;
using System.Linq;

namespace CatCafe.Behaviours
{
    public class ExpansionDefinitions : MonoBehaviour
    {
        #region Private Fields

        private ExpansionArea[] _expansionAreas;

        #endregion


        #region Unity Methods

        private void Awake()
        {
            _expansionAreas = GetComponentsInChildren<ExpansionArea>();
        }
        #endregion

        #region Public Methods
        public bool DoesExpansionExistForID(string id)
        {
            // Linear scan in hierarchy order; with duplicate IDs the first matching child is the
            // one used.
            return (_expansionAreas.Where(i => i.ID == id).FirstOrDefault() != null);
        }

        public Rect GetExpansionAreaRectForID(string id)
        {
            // Precondition: the id must exist (check with DoesExpansionExistForID first), because
            // FirstOrDefault yields null for an unknown id.
            return _expansionAreas.Where(i => i.ID == id).FirstOrDefault().GetExpansionAreaRect();
        }
        #endregion
    }
}
