/*
 * Wraps a NavigationGrid for path requests, cell reservations and obstacles, and draws an overlay
 * of grid cells for placing furniture. Initialise finds the door in the scene, stores the injected
 * services and subscribes to furniture and level-up events, which show the overlay or rebuild the
 * grid. RebuildNavigationGrid marks world and waiting-area cells walkable, blocks the border, then
 * recomputes per-cell furniture data that SetGridVisible reads to choose which cells to draw. Path
 * requests go through a one-entry cache that reuses the last result for matching points for up to
 * five seconds. Overlay cells are factory-made CellBehaviour objects kept in _cells and destroyed
 * whenever the overlay is rebuilt or hidden.
 */
using System.Collections.Generic;
using CatCafe.Behaviours;
using CatCafe.Enums;
using CatCafe.Events;
using CatCafe.Navigation;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    public class NavigationManager
    {
        /* Constants */

        public const int LayerMovableObstacle = 8;
        public const int LayerStationaryObstacle = 9;
        public const float PathfinderSize = 0.5f;
        /// <summary>
        /// Alpha for overlay cells drawn red over blocked grid cells; the next constant is used for
        /// free ones.
        /// </summary>
        public const float OccupiedCellRendererAlpha = 0.75f;
        public const float EmptyCellRendererAlpha = 0.5f;
        
        /* Private Vars */

        private List<CellBehaviour> _cells = new List<CellBehaviour>();

        /// <summary>
        /// Undefined while the overlay is hidden, otherwise the area currently drawn; compared
        /// against in SetGridVisible and HandleFurnitureModeActive.
        /// </summary>
        private FurnitureArea _currentGridArea;

        private DoorBehaviour _doorBehaviour;
        private WaitingAreaBounds _waitingAreaBounds;

        private WorldBounds _worldBounds;

        private FurnitureBounds _furnitureBounds;
        private NavigationGrid _navigationGrid;

        private InventoryManager _inventoryManager;
        private FurnitureManager _furnitureManager;
        private CellBehaviour.Factory _cellFactory;
        private ExpansionManager _expansionManager;

        /// <summary>
        /// Holds only the most recent request, so alternating between two requests never hits the
        /// cache.
        /// </summary>
        private MemoisedPathResult _lastMemoisedPathResults;

        [Inject]
        private void Initialise(WaitingAreaBounds waitingAreaBounds, WorldBounds worldBounds,
            FurnitureBounds furnitureBounds, NavigationGrid navigationGrid,
            InventoryManager inventoryManager, FurnitureManager furnitureManager, CellBehaviour.Factory cellFactory, ExpansionManager expansionManager)
        {
            // Looked up once here, so a door added later is not seen; GetDoorPosition handles it
            // being null.
            _doorBehaviour = Object.FindObjectOfType<DoorBehaviour>();

            _waitingAreaBounds = waitingAreaBounds;
            _worldBounds = worldBounds;
            _furnitureBounds = furnitureBounds;
            _navigationGrid = navigationGrid;
            _inventoryManager = inventoryManager;
            _furnitureManager = furnitureManager;
            _cellFactory = cellFactory;
            _expansionManager = expansionManager;
            
            _furnitureManager.OnFurnitureSelected += HandleFurnitureSelected;
            _furnitureManager.OnFurnitureDeselected += HandleFurnitureDeselected;
            _furnitureManager.OnFurniturePickedUp += HandleFurniturePickedUp;
            _inventoryManager.OnPlayerLevelUp += HandlePlayerLevelUp;
            _furnitureManager.OnFurnitureModeSet += HandleFurnitureModeActive;
        }

        private void HandleFurnitureSelected(object sender, FurnitureEventArgs e)
        {
            // Assumes the furniture's Behaviour is a FurnitureBehaviour; otherwise the as-cast
            // gives null and the next line throws.
            FurnitureBehaviour furnitureBehaviour = e.FurnitureInstance.Behaviour as FurnitureBehaviour;
            furnitureBehaviour.ShowGridForThisFurniture();
        }

        private void HandleFurnitureDeselected(object sender, FurnitureEventArgs e)
        {
            // Deselecting returns to the floor overlay instead of hiding the grid.
            SetGridVisible(true, FurnitureArea.Floor);
        }

        private void HandleFurniturePickedUp(object sender, FurnitureEventArgs e)
        {
            FurnitureBehaviour furnitureBehaviour = e.FurnitureInstance.Behaviour as FurnitureBehaviour;
            furnitureBehaviour.ShowGridForThisFurniture();
        }

        private void HandlePlayerLevelUp(float newLevel)
        {
            RebuildNavigationGrid();
        }

        private void HandleFurnitureModeActive(bool active)
        {
            // Only acts when the floor overlay is showing, so turning furniture mode on while the
            // overlay is hidden (Undefined) or showing walls changes nothing here.
            if (_currentGridArea == FurnitureArea.Floor)
                SetGridVisible(active, FurnitureArea.Floor);
        }

        public void RebuildNavigationGrid()
        {
            // Order matters: cells are made walkable first, then the border is blocked, so border
            // cells stay blocked even inside these bounds.
            _navigationGrid.SetNavigationStatusForCellsInBounds(_worldBounds.Bounds, NavigationState.Walkable);
            _navigationGrid.SetNavigationStatusForCellsInBounds(_waitingAreaBounds.Bounds, NavigationState.Walkable);
            _navigationGrid.SetGridBorderBlocked();

            // Rebuilding walkability does not refresh per-cell furniture data on its own, so it is
            // recomputed here.
            SetupFurnitureStatus();
        }

        public void SetupFurnitureStatus()
        {
            NavigationCell[,] cells = _navigationGrid.NavigationCells;
            for (int i = 0; i < cells.GetLength(0); i++)
            {
                for (int j = 0; j < cells.GetLength(1); j++)
                {
                    NavigationCell cell = cells[i, j];
                    // Both values are read later by SetGridVisible to filter which overlay cells
                    // are drawn.
                    cell.ValidFurniture = _furnitureBounds.GetValidFurnitureTypes(cell.WorldPosition);
                    cell.IsJeffRow = _furnitureBounds.GetIsJeffRow(cell.WorldPosition);
                }
            }
        }

        /// <summary>
        /// Walks an entity in a straight line to the endpoint using the nav grid, does not do any pathfinding - used for random destinations.
        /// </summary>
        public NavigationPath FindDirectPathToPoint(Vector2 endPoint)
        {
            return _navigationGrid.FindDirectPath(endPoint);
        }

        /// <summary>
        /// Request a path to a given point, a NavigationPath object or null is returned.
        /// </summary>
        public NavigationPath FindPathToPoint(Vector2 startPoint, Vector2 endPoint, bool nextBest)
        {
            // Reuses the last result only if it is under five seconds old, the nextBest flag
            // matches, and both points match within float tolerance.
            if (_lastMemoisedPathResults != null && _lastMemoisedPathResults.CanUseMemoisedPath(startPoint, endPoint, nextBest))
            {
                return _lastMemoisedPathResults.Path;
            }

            NavigationPath path =
                _navigationGrid.FindPath(startPoint, endPoint, nextBest);

            // A null result is cached too, so a failed search returns null again for the same
            // request until the entry expires.
            _lastMemoisedPathResults = new MemoisedPathResult(path, startPoint, endPoint, nextBest);
            
            return path;
        }

        /// <summary>
        /// Returns a NavigationPath object from the start point to the closest free node in the nav grid move.
        /// </summary>
        public NavigationPath PathToClosestFreePoint(Vector2 startPoint)
        {
            Vector2 closestFreePoint = _navigationGrid.GetClosestOpenPoint(startPoint);
            // FindDirectPath takes only the end point, so the route is a straight walk to the
            // nearest open point, not a searched path.
            return _navigationGrid.FindDirectPath(closestFreePoint);
        }

        /// <summary>
        /// Gets the door position of the current world.
        /// </summary>
        public Vector2 GetDoorPosition()
        {
            if (_doorBehaviour == null)
            {
                Debug.LogWarning("No door found in world!");
                // Callers get the world origin when no door exists and cannot tell this apart from
                // a door at that position.
                return Vector2.zero;
            }

            // The door's 3D position converts to Vector2, so its z value is dropped.
            return _doorBehaviour.transform.position;
        }

        /// <summary>
        /// Gets the position of a free navigation node inside in a given bounds.
        /// </summary>
        /// <param name="bounds">The given Bounds area to look within.</param>
        /// <returns>The target Vector2</returns>
        public Vector2 FindRandomFreePointInBounds(Bounds bounds)
        {
            return _navigationGrid.GetRandomFreePointInBounds(bounds);
        }

        /// <summary>
        /// Gets the position of a free position in the world area.
        /// </summary>
        /// <returns>A Vector2 in the world area.</returns>
        public Vector2 FindRandomPointInWorldArea()
        {
            return _navigationGrid.GetRandomFreePointInBounds(_worldBounds.Bounds);
        }

        /// <summary>
        /// Determines whether there there are any free points within the given bounds.
        /// </summary>
        /// <returns>if there is/are any free nodes in the waiting area.</returns>
        public bool DoesFreePointInWaitingAreaBoundsExist()
        {
            return _navigationGrid.DoesFreePointInBoundsExist(_waitingAreaBounds.Bounds);
        }

        /// <summary>
        /// Checks if a given pathfinder can move to the given point 
        /// </summary>
        public bool IsPointFree(Vector2 point)
        {
            return !_navigationGrid.IsBlocked(point);
        }

        #region Pathfinding Blocking Functions

        /// <summary>
        /// Sets the nodes in the path grid that are within the given bounds as reserved, blocking pathfinders from those points.
        /// </summary>
        public void SetCellsReservedInBounds(Bounds bounds, bool reserved, int owner)
        {
            _navigationGrid.SetCellsReservedInBounds(bounds, reserved, owner);
        }
        public void SetCellsReservedInBounds(Bounds bounds, bool reserved)
        {
            // Owner 0 is passed whenever no owner is given.
            SetCellsReservedInBounds(bounds, reserved, 0);
        }

        /// <summary>
        /// Sets the nodes in the path grid that are within the given bounds as permanently blocked, blocking pathfinders from those points.
        /// </summary>
        public void SetObstacleForBounds(Bounds bounds, bool active, int owner)
        {
            _navigationGrid.SetObstacleActive(bounds, active, owner);
            // Obstacle changes recolour the overlay straight away; reservation changes above do
            // not.
            RefreshCellColors();
        }
        public void SetObstacleForBounds(Bounds bounds, bool active)
        {
            SetObstacleForBounds(bounds, active, 0);
        }

        public bool AreBoundsClearForObstacle(Bounds bounds, int owner, FurnitureType furnitureType)
        {
            return _navigationGrid.AreBoundsClearForObstacle(bounds, owner, furnitureType);
        }

        #endregion

        /// <summary>
        /// Tests whether a bound object is within the unlocked expansion bounds This also tests whether
        /// the center of the bound object is within the actual walkable world area
        /// </summary>
        public bool AreBoundCellsWithinUnlockedExpansionBounds(Bounds bounds, bool checkEdges = true)
        {
            // First test we're in the world bounds for the bounding box's center point
            if(!_furnitureBounds.IsPointInBounds(bounds.center))
                return false;
                
            // Now do the more expensive test (checking every cell) 
            NavigationCell[,] cells = _navigationGrid.GetCellsInBounds(bounds, checkEdges);
            // Any cell outside the unlocked area fails the test. An empty cell array passes, so
            // the result then rests on the centre check alone.
            for (int x = 0; x < cells.GetLength(0); x++)
            {
                for (int y = 0; y < cells.GetLength(1); y++)
                {
                    NavigationCell cell = cells[x, y];
                    if (!_expansionManager.UnlockedAreaContains(cell.WorldPosition))
                        return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Snaps a given point in world space to the navigation grid.
        /// </summary>
        public Vector2 SnapPointToGrid(Vector2 targetPoint)
        {
            return _navigationGrid.SnapPointToGrid(targetPoint);
        }

        public Vector2 SnapObjectToGrid(Vector2 targetPosition, int sizeX, int sizeY)
        {
            float cellSize = _navigationGrid.CellSize;
            
            float width = sizeX * cellSize;
            float height = sizeY * cellSize;
            
            // Treats targetPosition as the centre of the object's first cell and shifts to the
            // object's centre by (width − cellSize)/2 on each axis. A 2×1 object on 0.5 cells
            // shifts by (0.25, 0), and a 1×1 object by zero, which makes this the same as
            // SnapPointToGrid.
            Vector2 objectCenterPoint = targetPosition + new Vector2(width/2f - cellSize/2f, height/2f - cellSize/2f);
            
            Vector2 snappedCenterPoint = SnapPointToGrid(objectCenterPoint);
            Vector2 differenceToSnappedPoint = snappedCenterPoint - objectCenterPoint;
            
            // Moves the target by the same offset that snapping applied to the centre, so objects
            // with even sizes line up on cell edges.
            return targetPosition + differenceToSnappedPoint;
        }
        
        public void SetGridVisible(bool visible)
        {
            SetGridVisible(visible, FurnitureArea.All);
        }

        /// <summary>
        /// Showing the area already shown only recolours its cells; hiding always rebuilds and
        /// clears the current area.
        /// </summary>
        public void SetGridVisible(bool visible, FurnitureArea area)
        {
            // Hiding clears the area, so the next show of any area rebuilds the cells rather than
            // only recolouring them.
            if (!visible)
            {
                _currentGridArea = FurnitureArea.Undefined;
            }
            else
            {
                if(_currentGridArea == area)
                {
                    RefreshCellColors();
                    return;
                }
                _currentGridArea = area;
            }

            // The existing overlay is destroyed before anything is drawn; Unity's Destroy removes
            // the objects at the end of the frame, and clearing the list drops them at once.
            CellBehaviour cellBehaviour = null;
            for (int i = 0; i < _cells.Count; i++)
            {
                cellBehaviour = _cells[i];
                GameObject.Destroy(cellBehaviour.gameObject);
                cellBehaviour = null;
            }
            _cells.Clear();

            if (visible)
            {
                NavigationCell cell = null;

                for (int x = 0; x < _navigationGrid.NavigationCells.GetLength(0); x++)
                {
                    for (int y = 0; y < _navigationGrid.NavigationCells.GetLength(1); y++)
                    {
                        cell = _navigationGrid.NavigationCells[x, y];
                        // Cells flagged IsJeffRow are left off the floor overlay only; wall and
                        // All overlays still show them.
                        if(cell.IsJeffRow && area == FurnitureArea.Floor)
                            continue;

                        // Cells outside the unlocked expansion area, or cells that take no
                        // furniture type, are never drawn.
                        if (!_expansionManager.UnlockedAreaContains(cell.WorldPosition) || cell.ValidFurniture.Count == 0)
                            continue;
                    
                        // A wall overlay shows only cells that accept wall furniture, a floor
                        // overlay shows only cells that don't, and All shows both.
                        if (area != FurnitureArea.All && ((area == FurnitureArea.Wall && !cell.ValidFurniture.Contains(FurnitureType.Wall)) || 
                                                          (area == FurnitureArea.Floor && cell.ValidFurniture.Contains(FurnitureType.Wall))))
                            continue;
                        
                        cellBehaviour = _cellFactory.Create(cell);
                        cellBehaviour.SetCellSize(_navigationGrid.CellSize, 1f/8f);
                        
                        // Blocked cells are drawn red and free cells light grey, the same colours
                        // RefreshCellColors applies.
                        if (_navigationGrid.IsBlocked(cell))
                        {
                           cellBehaviour.SetCellColor(new Color(0.8f, 0.1f, 0.2f, OccupiedCellRendererAlpha));
                        }
                        else
                        {
                            cellBehaviour.SetCellColor(new Color(0.8f, 0.8f, 0.8f, EmptyCellRendererAlpha));
                        }

                        _cells.Add(cellBehaviour);
                    }
                }
            }
        }

        public void RefreshCellColors()
        {
            CellBehaviour cellBehaviour = null;
            // Only recolours cells already drawn; it adds or removes none, so a change in which
            // cells qualify needs SetGridVisible.
            for (int i = 0; i < _cells.Count; i++)
            {
                cellBehaviour = _cells[i];

                if (_navigationGrid.IsBlocked(cellBehaviour.NavigationCell))
                {
                    cellBehaviour.SetCellColor(
                        new Color(0.8f,0.1f,0.2f, OccupiedCellRendererAlpha));
                }
                else
                {
                    cellBehaviour.SetCellColor(new Color(0.8f, 0.8f, 0.8f, EmptyCellRendererAlpha));
                }
            }
        }

        public float GetCellSize()
        {
            return _navigationGrid.CellSize;
        }

        /// <summary>
        /// Single cached path request, keyed on both points and the nextBest flag and stamped with
        /// the time it was computed.
        /// </summary>
        private class MemoisedPathResult
        {
            /// <summary>
            /// Lifetime in seconds of Unity's scaled game time.
            /// </summary>
            private const float MEMOISATION_TIMEOUT = 5;
            public NavigationPath Path;
            public Vector2 StartPoint;
            public Vector2 EndPoint;
            public bool NextBest;
            public float CalcTime;
            
            public MemoisedPathResult(NavigationPath path, Vector2 startPoint, Vector2 endPoint, bool nextBest) 
            {
                Path = path;
                StartPoint = startPoint;
                EndPoint = endPoint;
                CalcTime = Time.time;
                NextBest = nextBest;
            }

            public bool IsExpired()
            {
                // An entry is still usable at exactly five seconds and expires only once more time
                // has passed.
                if (Time.time - CalcTime > MEMOISATION_TIMEOUT)
                {
                    return true;
                }

                return false;
            }

            public bool CanUseMemoisedPath(Vector2 startPoint, Vector2 endPoint, bool nextBest)
            {
                if (IsExpired())
                {
                    return false;
                }
                
                if(NextBest != nextBest)
                    return false;

                if (IsCloseEnough(StartPoint, startPoint) && IsCloseEnough(EndPoint, endPoint))
                    return true;
                return false;
            }

            private bool IsCloseEnough(Vector2 a, Vector2 b)
            {
                // Mathf.Approximately allows only float rounding error, so a start point that
                // moved even slightly gets a new search.
                if(Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y))
                    return true;
                return false;
            }
        }
    }
}
