/*
 * Immutable integer grid coordinate with value equality and an octile distance estimate, in which
 * a diagonal step costs √2 and a straight step costs 1.
 */
using System;
using UnityEngine;

namespace CatCafe.Navigation
{
    public struct GridPosition : IEquatable<GridPosition>
    {
        public readonly int X;
        public readonly int Y;
        private const float Sqrt2 = 1.4142135f;

        public GridPosition(int x, int y)
        {
            X = x;
            Y = y;
        }

        public GridPosition AddDelta(int x, int y)
        {
            return new GridPosition(X + x, Y + y);
        }

        public float GetDeltaDist(GridPosition dest)
        {
            int dx = X - dest.X;
            if (dx < 0)
            {
                dx = -dx;
            }

            int dy = Y - dest.Y;
            if (dy < 0)
            {
                dy = -dy;
            }

            // Diagonal steps cover the shorter axis and straight steps the rest: (0,0) to (3,1)
            // gives 1.414 × 1 + 2 = 3.414.
            if (dx > dy)
            {
                return Sqrt2 * dy + (dx - dy);
            }

            return Sqrt2 * dx + (dy - dx);
        }

        public override int GetHashCode()
        {
            // XOR makes (x,y) and (y,x) share a hash, and every (n,n) hashes to 0; equality still
            // tells them apart.
            return X ^ Y;
        }

        public override string ToString()
        {
            return $"({X},{Y})";
        }

        public bool Equals(GridPosition other)
        {
            return X == other.X && Y == other.Y;
        }
    }
}
