namespace CatCafe.Behaviours {
	using System.Collections.Generic;
	using Runaway.Extensions;
	using UnityEngine;

	public class WorldBounds : MonoBehaviour {
		/// <summary>
		/// Built from the RectTransform size centred on the transform position, so it follows any
		/// resize or move.
		/// </summary>
		public Bounds Bounds {
			get {
				Vector2 size = ((RectTransform)transform).rect.size;
				return new Bounds(transform.position, size);
			}
		}

		public readonly int LayerMovableObstacle = 8;
		public readonly float ObstacleRadius = 0.8f;
		public readonly float ObstacleSpacing = 1;

		/// <summary>Clamp a point within the world bounds.</summary>
		/// <param name="targetPoint">Coordinates (in World-space) of a position to be evaluated.</param>
		/// <returns>Closest in-bounds point to targetPoint.</returns>
		public Vector2 GetClosestInBoundsPoint(Vector2 targetPoint) {
			return GetClosestInBoundsPoint(targetPoint, Vector2.zero);
		}

		/// <summary>Clamp an object of specified size within the world bounds.</summary>
		/// <param name="targetPoint">Coordinates (in World-space) of the bottom-left corner of an object to be evaluated.</param>
		/// <param name="objectSize">Size dimensions of the object to be evaluated.</param>
		/// <returns>Closest in-bounds point where the bottom-left corner of the object can be placed.</returns>
		public Vector2 GetClosestInBoundsPoint(Vector2 targetPoint, Vector2 objectSize) {
			// The object size is taken off each side of the half extent. Example: width 10 at x 0
			// with object width 2 gives bounds -3 to 3.
			var worldSize = ((RectTransform) transform).rect.size;

			var resultPoint = targetPoint;

			// Check X-Bounds
			var pointX = targetPoint.x;

			var halfBoundWidth = (worldSize.x / 2f) - objectSize.x;
			var boundX1 = transform.position.x + halfBoundWidth;
			var boundX2 = transform.position.x - halfBoundWidth;
			var avgX = (boundX2 + boundX1) / 2f;

			// In the event that world - bounds are smaller than the object, set x to be at the center
			if (boundX1 < boundX2) {
				pointX = avgX;
			} else {
				// Check right bound
				if (pointX > boundX1) {
					// In the event targetPoint is beyond the right bound and left bound, set x to be at the center
					// Otherwise, just set it to the right bound.
					if (pointX < boundX2) {
						pointX = avgX;
					} else {
						pointX = boundX1;
					}
				} else if (pointX < boundX2) {
					// Check left bound
					pointX = boundX2;
				}
			}

			// Check Y-bounds
			var pointY = targetPoint.y;
			var halfBoundHeight = (worldSize.y / 2f) - objectSize.y;
			var boundY1 = transform.position.y + halfBoundHeight;
			var boundY2 = transform.position.y - halfBoundHeight;
			var avgY = (boundY2 + boundY1) / 2f;

			if (boundY1 < boundY2) {
				pointY = avgY;
			} else {
				// Check upper bound
				if (pointY > boundY1) {
					if (pointY < boundY2) {
						pointY = avgY;
					} else {
						pointY = boundY1;
					}
				} else if (pointY < boundY2) {
					// Check lower bound
					pointY = boundY2;
				}
			}

			resultPoint.Set(pointX, pointY);

			return resultPoint;
		}

		public Vector2 GetRandomPointInBounds() {
			var boundSize = ((RectTransform)transform).rect.size;
			// Uniform over the full rectangle, without any margin for object size.
			var relVector = new Vector2(Random.Range(-boundSize.x / 2, boundSize.x / 2), Random.Range(-boundSize.y / 2, boundSize.y / 2));
			Vector2 pointInBounds = (Vector2)transform.position + relVector;
			return pointInBounds;
		}

		/// <summary>
		/// Edges count as inside.
		/// </summary>
		public bool IsPointInBounds(Vector2 point) {
			var boundSize = ((RectTransform)transform).rect.size;

			// Check X Bounds
			var boundX1 = transform.position.x + (boundSize.x / 2);
			var boundX2 = transform.position.x - (boundSize.x / 2);

			if (point.x > boundX1) {
				return false;
			}

			if (point.x < boundX2) {
				return false;
			}

			// Check Y Bounds
			var boundY1 = transform.position.y + (boundSize.y / 2);
			var boundY2 = transform.position.y - (boundSize.y / 2);

			if (point.y > boundY1) {
				return false;
			}

			if (point.y < boundY2) {
				return false;
			}

			return true;
		}

		public bool DoBoundsOverlap(Bounds bounds) {
			return Bounds.Intersects(bounds);
		}

		public List<Vector2> GetHorizontalDistributedPoints(int numberOfPoints) {
			return GetHorizontalDistributedPoints(numberOfPoints, 0);
		}

		/// <summary>
		/// Splits the width into numberOfPoints + 1 equal gaps and leaves out both edges. Example:
		/// width 12 with 3 points gives x at min + 3, 6 and 9. Zero points returns an empty list.
		/// </summary>
		public List<Vector2> GetHorizontalDistributedPoints(int numberOfPoints, float yScatter) {
			var pointsInBounds = new List<Vector2>();

			Bounds worldBounds = Bounds;

			var numberOfPointsPlusOne = numberOfPoints + 1;
			var horizontalInterval = worldBounds.size.x / numberOfPointsPlusOne;

			for (var i = 1; i < numberOfPointsPlusOne; i++) {
				var randYScatter = Random.Range(-yScatter, yScatter);
				var spawnPoint = new Vector2(worldBounds.min.x + horizontalInterval * i, worldBounds.center.y + randYScatter);
				pointsInBounds.Add(spawnPoint);
			}

			return pointsInBounds;
		}

		public List<Vector2> GetLeftHorizontalDistributedPoints(int numberOfPoints, float yScatter = 0) {
			var pointsInBounds = new List<Vector2>();

			Bounds worldBounds = Bounds;

			// Width is always split into quarters whatever the count, so three points fill the
			// inner stops and more than three go to the right edge or beyond.
			var numberOfPointsPlusOne = 4;
			var horizontalInterval = worldBounds.size.x / numberOfPointsPlusOne;

			for (var i = 1; i < numberOfPoints + 1; i++) {
				var randYScatter = Random.Range(-yScatter, yScatter);
				var spawnPoint = new Vector2(worldBounds.min.x + horizontalInterval * i, worldBounds.center.y + randYScatter);
				pointsInBounds.Add(spawnPoint);
			}

			return pointsInBounds;
		}
	}
}
