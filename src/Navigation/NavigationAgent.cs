/*
 * Per-object MonoBehaviour that gets paths from NavigationManager and keeps the grid cells around
 * its destination reserved under its own instance ID. Each new request first releases the last
 * reserved destination, then reserves an AgentSize box around the new path's final point. The path
 * accessors forward to the current NavigationPath and need a path to have been requested first.
 */
using UnityEngine;
using Zenject;
using CatCafe.Managers;

namespace CatCafe.Navigation
{
    public class NavigationAgent : MonoBehaviour
    {
        public Vector2 AgentSize = new Vector2(1.5f, 1f);
        public float NavigationCellSize
        {
            get { return _navigationManager.GetCellSize(); }
        }
        
        private NavigationManager _navigationManager;
        private NavigationPath _navigationPath;
        private Vector2 _lastDestination;

        [Inject]
        private void Initialise(NavigationManager navigationManager)
        {
            _navigationManager = navigationManager;
        }

        #region Path Finding

        public void ReserveCurrentPosition()
        {
            SetLocationReserved(transform.position, true);
            // Recording this position as the last destination lets the next path request release
            // this reservation.
            _lastDestination = transform.position;
        }

        public void UnreserveLastDestination()
        {
            SetLocationReserved(_lastDestination, false);
        }

        public void PathToClosestFreeSpace()
        {
            UnreserveLastDestination();
            _navigationPath = _navigationManager.PathToClosestFreePoint(transform.position);
            SetDestinationReserved(true);
        }

        public void PathToPoint(Vector2 point)
        {
            PathToPoint(point, false);
        }
        
        public void PathToPoint(Vector2 point, bool nextBest)
        {
            UnreserveLastDestination();
            _navigationPath = _navigationManager.FindPathToPoint(transform.position, point, nextBest);
            // When the search fails, a straight direct path to the point is used instead, so the
            // agent still gets a path and a reserved destination.
            if (_navigationPath == null)
            {
                _navigationPath = _navigationManager.FindDirectPathToPoint(point);
            }

            SetDestinationReserved(true);
        }

        public bool HasNextPoint()
        {
            return _navigationPath.HasNextPoint();
        }

        public Vector2 GetNextPoint()
        {
            return _navigationPath.GetNextPoint();
        }

        public Vector2[] GetFunneledPoints()
        {
            return _navigationPath.GetFunnelPoints();
        }

        public Vector2 GetPoint(int index)
        {
            return _navigationPath.PeekPoint(index);
        }

        public int GetPathLength()
        {
            return _navigationPath.GetPathLength();
        }

        public Vector2 PeekDestination()
        {
            return _navigationPath.PeekDestination();
        }

        #endregion

        // private methods

        private void SetDestinationReserved(bool reserved)
        {
            // Expects a path with at least one point, because PeekDestination indexes its last
            // entry.
            Vector2 dest = _navigationPath.PeekDestination();
            _lastDestination = dest;
            SetLocationReserved(dest, reserved);
        }

        private void SetLocationReserved(Vector2 location, bool reserved)
        {
            Vector2 agentSize = AgentSize;
            Bounds bounds = new Bounds(location, agentSize);
            // The instance ID is the owner, so this object's reservations are recorded under its
            // own ID rather than the default 0.
            _navigationManager.SetCellsReservedInBounds(bounds, reserved, gameObject.GetInstanceID());
        }

        public void DrawPath()
        {
            if (_navigationPath != null)
                _navigationPath.Draw();
        }
    }
}
