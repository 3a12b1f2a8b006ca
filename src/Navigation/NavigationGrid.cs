using System.Collections.Generic;
using CatCafe.Enums;
using UnityEngine;

namespace CatCafe.Navigation
{
    /// <summary>
    /// The café floor cut into square cells over this object's rect, centred on its position.
    /// Keeps each cell's walkability, furniture obstacles and agent reservations, and finds paths
    /// with A* over the eight neighbours of a cell.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class NavigationGrid : MonoBehaviour
    {
        public float CellSize = 0.5f;

        private const float Sqrt2 = 1.4142135f;

        private NavigationCell[,] _cells;
        private Vector2 _origin;

        /// <summary>
        /// World position of the grid's bottom-left corner.
        /// </summary>
        private Vector2 Origin
        {
            get
            {
                if (_cells == null)
                {
                    BuildCells();
                }
                return _origin;
            }
        }

        /// <summary>
        /// Agents holding a reservation on a cell, by cell; the cell stays Reserved while any
        /// remain.
        /// </summary>
        private readonly Dictionary<GridPosition, HashSet<int>> _reservations = new Dictionary<GridPosition, HashSet<int>>();

        /// <summary>
        /// Built on first use from the rect's size, so the rect can be sized after the component
        /// is added. Every cell starts Blocked.
        /// </summary>
        public NavigationCell[,] NavigationCells
        {
            get
            {
                if (_cells == null)
                {
                    BuildCells();
                }
                return _cells;
            }
        }

        private void BuildCells()
        {
            Vector2 size = ((RectTransform)transform).rect.size;
            int width = Mathf.Max(1, Mathf.FloorToInt(size.x / CellSize));
            int height = Mathf.Max(1, Mathf.FloorToInt(size.y / CellSize));

            _origin = (Vector2)transform.position - new Vector2(width, height) * (CellSize / 2f);
            _cells = new NavigationCell[width, height];

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    _cells[x, y] = new NavigationCell
                    {
                        GridPosition = new GridPosition(x, y),
                        WorldPosition = _origin + new Vector2((x + 0.5f) * CellSize, (y + 0.5f) * CellSize),
                        NavigationState = NavigationState.Blocked
                    };
                }
            }
        }

        #region Cell lookup

        /// <summary>
        /// The cell holding the point, or null outside the grid.
        /// </summary>
        public NavigationCell GetCell(Vector2 point)
        {
            NavigationCell[,] cells = NavigationCells;
            int x = Mathf.FloorToInt((point.x - _origin.x) / CellSize);
            int y = Mathf.FloorToInt((point.y - _origin.y) / CellSize);

            if (x < 0 || y < 0 || x >= cells.GetLength(0) || y >= cells.GetLength(1))
            {
                return null;
            }
            return cells[x, y];
        }

        private NavigationCell GetClampedCell(Vector2 point)
        {
            NavigationCell[,] cells = NavigationCells;
            int x = Mathf.Clamp(Mathf.FloorToInt((point.x - _origin.x) / CellSize), 0, cells.GetLength(0) - 1);
            int y = Mathf.Clamp(Mathf.FloorToInt((point.y - _origin.y) / CellSize), 0, cells.GetLength(1) - 1);
            return cells[x, y];
        }

        /// <summary>
        /// The cells whose centres lie in the bounds, in grid order. Without checkEdges a centre
        /// lying exactly on the edge of the bounds is left out.
        /// </summary>
        public NavigationCell[,] GetCellsInBounds(Bounds bounds, bool checkEdges)
        {
            NavigationCell[,] cells = NavigationCells;
            int width = cells.GetLength(0);
            int height = cells.GetLength(1);

            int minX = Mathf.Max(0, Mathf.CeilToInt((bounds.min.x - _origin.x) / CellSize - 0.5f));
            int minY = Mathf.Max(0, Mathf.CeilToInt((bounds.min.y - _origin.y) / CellSize - 0.5f));
            int maxX = Mathf.Min(width - 1, Mathf.FloorToInt((bounds.max.x - _origin.x) / CellSize - 0.5f));
            int maxY = Mathf.Min(height - 1, Mathf.FloorToInt((bounds.max.y - _origin.y) / CellSize - 0.5f));

            if (!checkEdges)
            {
                if (minX <= maxX && Mathf.Approximately(cells[minX, 0].WorldPosition.x, bounds.min.x)) minX++;
                if (minX <= maxX && Mathf.Approximately(cells[maxX, 0].WorldPosition.x, bounds.max.x)) maxX--;
                if (minY <= maxY && Mathf.Approximately(cells[0, minY].WorldPosition.y, bounds.min.y)) minY++;
                if (minY <= maxY && Mathf.Approximately(cells[0, maxY].WorldPosition.y, bounds.max.y)) maxY--;
            }

            NavigationCell[,] result = new NavigationCell[Mathf.Max(0, maxX - minX + 1), Mathf.Max(0, maxY - minY + 1)];
            for (int x = 0; x < result.GetLength(0); x++)
            {
                for (int y = 0; y < result.GetLength(1); y++)
                {
                    result[x, y] = cells[minX + x, minY + y];
                }
            }
            return result;
        }

        /// <summary>
        /// The centre of the cell of the lattice holding the point, inside the grid or not.
        /// </summary>
        public Vector2 SnapPointToGrid(Vector2 point)
        {
            Vector2 origin = Origin;
            float x = (Mathf.FloorToInt((point.x - origin.x) / CellSize) + 0.5f) * CellSize;
            float y = (Mathf.FloorToInt((point.y - origin.y) / CellSize) + 0.5f) * CellSize;
            return origin + new Vector2(x, y);
        }

        #endregion

        #region Cell state

        public bool IsBlocked(NavigationCell cell)
        {
            return cell.IsObstacle || cell.NavigationState != NavigationState.Walkable;
        }

        /// <summary>
        /// Points outside the grid count as blocked.
        /// </summary>
        public bool IsBlocked(Vector2 point)
        {
            NavigationCell cell = GetCell(point);
            return cell == null || IsBlocked(cell);
        }

        /// <summary>
        /// A cell made Walkable goes back to Reserved if an agent still holds it.
        /// </summary>
        public void SetNavigationStatusForCellsInBounds(Bounds bounds, NavigationState state)
        {
            foreach (NavigationCell cell in GetCellsInBounds(bounds, true))
            {
                cell.NavigationState = state == NavigationState.Walkable && _reservations.ContainsKey(cell.GridPosition)
                    ? NavigationState.Reserved
                    : state;
            }
        }

        /// <summary>
        /// Blocks the outermost ring of cells so nothing walks off the grid.
        /// </summary>
        public void SetGridBorderBlocked()
        {
            NavigationCell[,] cells = NavigationCells;
            int width = cells.GetLength(0);
            int height = cells.GetLength(1);

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (x == 0 || y == 0 || x == width - 1 || y == height - 1)
                    {
                        cells[x, y].NavigationState = NavigationState.Blocked;
                    }
                }
            }
        }

        /// <summary>
        /// Reserving takes walkable cells for the owner; releasing frees only the owner's hold, so
        /// a cell shared by two agents stays reserved until both let go.
        /// </summary>
        public void SetCellsReservedInBounds(Bounds bounds, bool reserved, int owner)
        {
            foreach (NavigationCell cell in GetCellsInBounds(bounds, true))
            {
                HashSet<int> owners;
                _reservations.TryGetValue(cell.GridPosition, out owners);

                if (reserved)
                {
                    if (cell.NavigationState != NavigationState.Walkable && cell.NavigationState != NavigationState.Reserved)
                        continue;

                    if (owners == null)
                    {
                        owners = new HashSet<int>();
                        _reservations.Add(cell.GridPosition, owners);
                    }
                    owners.Add(owner);
                    cell.NavigationState = NavigationState.Reserved;
                }
                else if (owners != null && owners.Remove(owner) && owners.Count == 0)
                {
                    _reservations.Remove(cell.GridPosition);
                    if (cell.NavigationState == NavigationState.Reserved)
                    {
                        cell.NavigationState = NavigationState.Walkable;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the cells as an obstacle of the owner, or takes the owner's mark away; a cell
        /// stays an obstacle while any owner remains.
        /// </summary>
        public void SetObstacleActive(Bounds bounds, bool active, int owner)
        {
            foreach (NavigationCell cell in GetCellsInBounds(bounds, true))
            {
                if (active)
                {
                    cell.AddOwner(owner);
                }
                else
                {
                    cell.RemoveOwner(owner);
                }
                cell.IsObstacle = cell.HasAnyOwner();
            }
        }

        /// <summary>
        /// True when the bounds cover at least one cell and every covered cell takes this type of
        /// furniture and holds no other owner's obstacle.
        /// </summary>
        public bool AreBoundsClearForObstacle(Bounds bounds, int owner, FurnitureType furnitureType)
        {
            NavigationCell[,] cells = GetCellsInBounds(bounds, true);
            if (cells.Length == 0)
            {
                return false;
            }

            foreach (NavigationCell cell in cells)
            {
                if (!cell.ValidFurniture.Contains(furnitureType))
                    return false;

                if (cell.IsObstacle && !cell.HasOwner(owner))
                    return false;
            }
            return true;
        }

        #endregion

        #region Free points

        public bool DoesFreePointInBoundsExist(Bounds bounds)
        {
            foreach (NavigationCell cell in GetCellsInBounds(bounds, true))
            {
                if (!IsBlocked(cell))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The centre of a random free cell in the bounds; the centre of the bounds when none is
        /// free.
        /// </summary>
        public Vector2 GetRandomFreePointInBounds(Bounds bounds)
        {
            List<NavigationCell> freeCells = new List<NavigationCell>();
            foreach (NavigationCell cell in GetCellsInBounds(bounds, true))
            {
                if (!IsBlocked(cell))
                    freeCells.Add(cell);
            }

            if (freeCells.Count == 0)
            {
                return bounds.center;
            }
            return freeCells[Random.Range(0, freeCells.Count)].WorldPosition;
        }

        /// <summary>
        /// The centre of the free cell nearest the point; the point itself when no cell is free.
        /// </summary>
        public Vector2 GetClosestOpenPoint(Vector2 point)
        {
            Vector2 closest = point;
            float closestSqrDistance = float.MaxValue;

            foreach (NavigationCell cell in NavigationCells)
            {
                if (IsBlocked(cell))
                    continue;

                float sqrDistance = (cell.WorldPosition - point).sqrMagnitude;
                if (sqrDistance < closestSqrDistance)
                {
                    closestSqrDistance = sqrDistance;
                    closest = cell.WorldPosition;
                }
            }
            return closest;
        }

        #endregion

        #region Paths

        /// <summary>
        /// A path of the end point alone: the agent walks straight at it.
        /// </summary>
        public NavigationPath FindDirectPath(Vector2 endPoint)
        {
            return new NavigationPath(new List<Vector2> { endPoint });
        }

        /// <summary>
        /// A* from the start's cell to the end's cell through free cells; diagonal steps may not
        /// cut the corner of a blocked cell. The path leaves out the start cell and ends on the end
        /// point itself. If the end cell is blocked or cannot be reached, nextBest ends the path on
        /// the reachable cell nearest the end; otherwise null is returned.
        /// </summary>
        public NavigationPath FindPath(Vector2 startPoint, Vector2 endPoint, bool nextBest)
        {
            NavigationCell start = GetClampedCell(startPoint);
            NavigationCell end = GetClampedCell(endPoint);

            if (IsBlocked(end) && !nextBest)
            {
                return null;
            }

            NavigationCell[,] cells = NavigationCells;
            HashSet<NavigationCell> touched = new HashSet<NavigationCell>();
            HashSet<NavigationCell> closed = new HashSet<NavigationCell>();
            PriorityQueue<NavigationCell, float> open = new PriorityQueue<NavigationCell, float>();

            start.ResetCell();
            start.CalcHeuristic(end, HeuristicMethod.Diagonal);
            touched.Add(start);
            open.Enqueue(start, start.Score);

            NavigationCell reached = null;
            NavigationCell nearest = start;

            while (open.Count > 0)
            {
                NavigationCell current = open.Dequeue();
                if (!closed.Add(current))
                    continue;

                if (current.Heuristic < nearest.Heuristic)
                {
                    nearest = current;
                }

                if (current == end)
                {
                    reached = current;
                    break;
                }

                for (int dx = -1; dx <= 1; dx++)
                {
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        if (dx == 0 && dy == 0)
                            continue;

                        int nx = current.GridPosition.X + dx;
                        int ny = current.GridPosition.Y + dy;
                        if (nx < 0 || ny < 0 || nx >= cells.GetLength(0) || ny >= cells.GetLength(1))
                            continue;

                        NavigationCell next = cells[nx, ny];
                        if (closed.Contains(next) || IsBlocked(next))
                            continue;

                        if (dx != 0 && dy != 0 &&
                            (IsBlocked(cells[current.GridPosition.X + dx, current.GridPosition.Y]) ||
                             IsBlocked(cells[current.GridPosition.X, current.GridPosition.Y + dy])))
                            continue;

                        float cost = current.Cost + (dx != 0 && dy != 0 ? Sqrt2 : 1f);
                        if (touched.Contains(next) && cost >= next.Cost)
                            continue;

                        if (touched.Add(next))
                        {
                            next.ResetCell();
                        }
                        next.Parent = current;
                        next.Cost = cost;
                        next.CalcHeuristic(end, HeuristicMethod.Diagonal);
                        open.Enqueue(next, next.Score);
                    }
                }
            }

            NavigationCell last = reached ?? (nextBest ? nearest : null);
            NavigationPath path = null;

            if (last != null)
            {
                List<NavigationCell> pathCells = new List<NavigationCell>();
                for (NavigationCell cell = last; cell != null && cell != start; cell = cell.Parent)
                {
                    pathCells.Insert(0, cell);
                }

                path = new NavigationPath(pathCells);
                if (last == end)
                {
                    // The last cell's centre gives way to the exact point asked for.
                    if (pathCells.Count > 0)
                        path.StripLastPoint();
                    path.AppendPoint(endPoint);
                }
                else if (pathCells.Count == 0)
                {
                    path.AppendPoint(start.WorldPosition);
                }
            }

            foreach (NavigationCell cell in touched)
            {
                cell.ResetCell();
            }
            return path;
        }

        #endregion
    }
}
