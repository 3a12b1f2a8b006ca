/*
 * Represents one grid cell for path search and for debug drawing. CalcHeuristic computes the
 * heuristic toward a destination and adds it to Cost to get Score, while Parent links cells back
 * along a path; ResetCell clears these values between searches. A list of integer owners, kept
 * free of duplicates, records which ids hold the cell. Three color properties turn the cell's
 * flags, state, accepted furniture and last heuristic into semi-transparent tints for
 * visualization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CatCafe.Enums;
using UnityEngine;

namespace CatCafe.Navigation
{
    [Serializable]
    public class NavigationCell : IEquatable<NavigationCell>
    {
        public float Cost { get; set; }

        public float Heuristic { get; private set; }

        public float Score { get; set; }

        public NavigationCell Parent { get; set; }

        /// <summary>
        /// The obstacle flag wins over the avoidance flag, and both win over NavigationState; every
        /// color shares the same 0.65 alpha.
        /// </summary>
        public Color NavigationColor
        {
            get
            {
                if (this.IsObstacle)
                {
                    return new Color(1f, 0f, 1f, _cellAlpha);
                }
                if (this.IsAvoidanceArea)
                {
                    return new Color(0f, 1f, 1f, _cellAlpha);
                }
                switch (this.NavigationState)
                {
                    case NavigationState.Walkable:
                        return new Color(0f, 1f, 0f, _cellAlpha);
                    case NavigationState.Blocked:
                        return new Color(1f, 0f, 0f, _cellAlpha);
                    case NavigationState.Reserved:
                        return new Color(1f, 0.92f, 0.016f, _cellAlpha);
                    case NavigationState.Obstacle:
                        return new Color(1f, 0f, 1f, _cellAlpha);
                    case NavigationState.ObstaclePath:
                        return new Color(0f, 0f, 1f, _cellAlpha);
                    default:
                        return new Color(1f, 1f, 1f, _cellAlpha);
                }
            }
        }

        /// <summary>
        /// Adds the color of each accepted furniture type onto black, so sets of types blend:
        /// Normal plus Rug gives red plus green, which is yellow. InteractiveFurniture falls to the
        /// helper's black default and adds nothing.
        /// </summary>
        public Color FurnitureColor
        {
            get
            {
                if (this.IsObstacle)
                {
                    return new Color(1f, 0f, 1f, _cellAlpha);
                }
                Color c = Color.black;
                if (this.ValidFurniture.Contains(FurnitureType.Normal))
                {
                    c += FurnitureTypeHelper.GetColor(FurnitureType.Normal);
                }
                if (this.ValidFurniture.Contains(FurnitureType.Rug))
                {
                    c += FurnitureTypeHelper.GetColor(FurnitureType.Rug);
                }
                if (this.ValidFurniture.Contains(FurnitureType.Wall))
                {
                    c += FurnitureTypeHelper.GetColor(FurnitureType.Wall);
                }
                if (this.ValidFurniture.Contains(FurnitureType.FloorObject))
                {
                    c += FurnitureTypeHelper.GetColor(FurnitureType.FloorObject);
                }
                if (this.ValidFurniture.Contains(FurnitureType.InteractiveFurniture))
                {
                    c += FurnitureTypeHelper.GetColor(FurnitureType.InteractiveFurniture);
                }
                // Alpha is reset here because adding colors also sums their alpha channels.
                c.a = _cellAlpha;
                return c;
            }
        }

        /// <summary>
        /// Each read drains brightness by 2 per second of frame time, so the fade only advances
        /// while this getter is polled.
        /// </summary>
        public Color HeuristicColor
        {
            get
            {
                if (this._displayBrightness > 0f)
                {
                    this._displayBrightness -= 2f * Time.deltaTime;
                }
                else
                {
                    this._displayBrightness = 0f;
                }
                // A brightness of 10 or more shows white; a heuristic of 10 that is read every
                // frame fades to black in about 5 seconds.
                float num = Mathf.Clamp01(this._displayBrightness / 10f);
                return new Color(num, num, num, 1f);
            }
        }

        public void CalcHeuristic(NavigationCell dest, HeuristicMethod method)
        {
            switch (method)
            {
                case HeuristicMethod.Manhattan:
                    // Example: from (2,3) to (5,7) the heuristic is 3 + 4 = 7.
                    this.Heuristic = Mathf.Abs(this.GridPosition.X - dest.GridPosition.X) + Mathf.Abs(this.GridPosition.Y - dest.GridPosition.Y);
                    break;
                case HeuristicMethod.Diagonal:
                    this.Heuristic = this.GridPosition.GetDeltaDist(dest.GridPosition);
                    break;
                default:
                    throw new NotImplementedException("Heuristic method not implemented");
            }
            // Cost must already be set before this call, or Score holds only the heuristic part.
            this.Score = this.Heuristic + this.Cost;
            // Restarts the debug fade from the new heuristic value.
            this._displayBrightness = this.Heuristic;
        }

        /// <summary>
        /// Owners, flags and accepted furniture survive a reset; only search state is cleared.
        /// </summary>
        public void ResetCell()
        {
            this.Heuristic = 0f;
            this.Cost = 0f;
            this.Score = 0f;
            this.Parent = null;
        }

        /// <summary>
        /// The check keeps each owner id in the list at most once.
        /// </summary>
        public void AddOwner(int owner)
        {
            if (!this.Owners.Contains(owner))
            {
                this.Owners.Add(owner);
            }
        }

        /// <summary>
        /// Replaces every existing owner with the given one.
        /// </summary>
        public void SetOwner(int owner)
        {
            this.Owners.Clear();
            this.AddOwner(owner);
        }

        public void RemoveOwner(int owner)
        {
            if (this.Owners.Contains(owner))
            {
                this.Owners.Remove(owner);
            }
        }

        public bool HasOwner(int owner)
        {
            return this.Owners.Contains(owner);
        }

        public bool HasAnyOwner()
        {
            return this.Owners.Count > 0;
        }

        public void ClearOwners()
        {
            this.Owners.Clear();
        }

        public override string ToString()
        {
            // The $ in each format is a literal, so a value of 1234.7 prints as $1,235, rounded
            // and grouped.
            return string.Format("{0} S={1:$#,##}, H={2:$#,##}, C={3:$#,##}", new object[]
            {
                this.GridPosition,
                this.Score,
                this.Heuristic,
                this.Cost
            });
        }

        /// <summary>
        /// Identity is the grid position alone, so two cells at the same position are equal
        /// whatever their costs or state.
        /// </summary>
        public bool Equals(NavigationCell other)
        {
            return this.GridPosition.Equals(other.GridPosition);
        }

        /// <summary>
        /// Excluded from serialization, so owner claims exist only at runtime.
        /// </summary>
        [NonSerialized]
        private List<int> Owners = new List<int>();

        public Vector2 WorldPosition;

        public GridPosition GridPosition;

        public NavigationState NavigationState;

        public bool IsObstacle;

        public bool IsAvoidanceArea;

        public bool IsJeffRow;

        /// <summary>
        /// Furniture types this cell accepts; FurnitureColor reads them.
        /// </summary>
        public List<FurnitureType> ValidFurniture = new List<FurnitureType>();

        private static readonly float _cellAlpha = 0.65f;

        /// <summary>
        /// Set by CalcHeuristic and decayed each time HeuristicColor is read.
        /// </summary>
        private float _displayBrightness;
    }
}
