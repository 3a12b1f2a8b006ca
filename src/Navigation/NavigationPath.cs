/*
 * Ordered list of world points with a cursor: GetNextPoint returns the point at the cursor and
 * moves past it, while the Peek methods and GetPathLength only read. The list constructor keeps
 * the caller's list rather than copying it, so AppendPoint and StripLastPoint change that list
 * too.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CatCafe.Navigation
{
    public class NavigationPath
    {
        private List<Vector2> _path = new List<Vector2>(8);

        private int _currentIndex;

        public NavigationPath(List<NavigationCell> path)
        {
            _currentIndex = 0;

            foreach (NavigationCell cell in path)
            {
                _path.Add(cell.WorldPosition);
            }
        }

        public NavigationPath(List<Vector2> path)
        {
            _currentIndex = 0;
            _path = path;
        }

        public bool HasNextPoint()
        {
            // Becomes false once every point has been consumed; GetNextPoint past that point
            // throws.
            return _currentIndex < _path.Count;
        }

        public Vector2 GetNextPoint()
        {
            Vector2 point = _path[_currentIndex];
            _currentIndex++;

            return point;
        }

        public Vector2[] GetFunnelPoints()
        {
            // Consumes one point and peeks the next without consuming it: with 3 points and the
            // cursor at 1, returns [p1, p2] and leaves the cursor at 2.
            Vector2 point1 = GetNextPoint();
            if (_path.Count > _currentIndex)
            {
                Vector2 point2 = _path[_currentIndex];
                return new Vector2[] { point1, point2 };
            }
            else
                return new Vector2[] { point1 };
        }

        public Vector2 PeekPoint(int index)
        {
            return _path[index];
        }

        public int GetPathLength()
        {
            return _path.Count;
        }

        public Vector2 PeekDestination()
        {
            return _path[_path.Count - 1];
        }

        public void AppendPoint(Vector2 point)
        {
            _path.Add(point);
        }

        public void StripLastPoint()
        {
            // Throws on an empty path; the cursor is not adjusted, so it can end up past the new
            // end.
            _path.RemoveAt(_path.Count - 1);
        }

        public void Draw()
        {
            Vector2 lastPoint = new Vector2();
            for (int i = 0; i < _path.Count; i++)
            {
                Vector2 point = _path[i];

                // Lines join consecutive points only, so a single-point path draws nothing.
                if (i > 0)
                {
                    Debug.DrawLine(lastPoint, point, Color.green);
                }

                lastPoint = point;
            }
        }
    }
}
