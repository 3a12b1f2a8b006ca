/*
 * Spawns a visual cell for a navigation grid cell: the factory places it at the cell's world
 * position and keeps the NavigationCell reference, while size and colour requests pass straight to
 * the child CellRenderer found in Awake.
 */
using CatCafe.AI;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.Animators;
using CatCafe.Navigation;
using UnityEngine;
using Zenject;

namespace CatCafe.Behaviours
{
    public class CellBehaviour : MonoBehaviour
    {
        CellRenderer _cellRenderer;

        public NavigationCell NavigationCell;

        public void Awake()
        {
            // Size and colour calls depend on this lookup, so they only work after Awake has run.
            _cellRenderer = GetComponentInChildren<CellRenderer>();
        }

        public void SetCellSize(float size, float padding)
        {
            _cellRenderer.SetCellSize(size, padding);
        }

        public void SetCellColor(Color color)
        {
            _cellRenderer.SetCellColor(color);
        }

        public class Factory : PlaceholderFactory<CellBehaviour>
        {
            [Inject]
            public void Initialise()
            {
            }

            public CellBehaviour Create(NavigationCell navCell)
            {
                var go = base.Create();

                go.NavigationCell = navCell;
                go.transform.position = navCell.WorldPosition;

                return go;
            }
        }
    }
}
