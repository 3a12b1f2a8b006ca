/*
 * Builds a 20 by 12 navigation grid, blocks its border and places a furniture obstacle between two
 * points. It then checks that FindPath routes around the obstacle through free cells one step at a
 * time, and that clearing the same obstacle gives a straight path.
 */
using CatCafe.Enums;
using CatCafe.Navigation;
using UnityEngine;
using Xunit;

namespace CatCafe.Tests
{
    [Collection("Engine")]
    public class NavigationTests
    {
        [Fact]
        public void PathGoesAroundAFurnitureObstacleAndStraightOnceItIsGone()
        {
            EngineStandIn.Reset();
            var gridObject = new GameObject("NavigationGrid");
            NavigationGrid grid = gridObject.AddComponent<NavigationGrid>();
            ((RectTransform)gridObject.transform).sizeDelta = new Vector2(10f, 6f);   // 20 x 12 cells of 0.5
            grid.SetNavigationStatusForCellsInBounds(new Bounds(Vector3.zero, new Vector3(10f, 6f)), NavigationState.Walkable);
            grid.SetGridBorderBlocked();

            // A tall piece between the two points leaves a one-cell gap above and below it.
            var furniture = new Bounds(Vector3.zero, new Vector3(1f, 4f));
            // The obstacle covers y from -2 to 2, and the border row above 2.5 is blocked, so the
            // only way past runs through the rows centred on 2.25 or -2.25. That is why wentAround
            // tests for a |y| above 2.
            grid.SetObstacleActive(furniture, true, 7);

            NavigationPath path = grid.FindPath(new Vector2(-3f, 0f), new Vector2(3f, 0f), false);

            Assert.NotNull(path);
            Assert.Equal(new Vector2(3f, 0f), path.PeekDestination());
            Vector2 previous = new Vector2(-2.75f, 0.25f);   // centre of the start's cell
            bool wentAround = false;
            for (int i = 0; i < path.GetPathLength(); i++)
            {
                Vector2 point = path.PeekPoint(i);
                Assert.False(furniture.Contains(point));
                Assert.False(grid.IsBlocked(point));
                // A straight neighbour is 0.5 away and a diagonal one about 0.71, so 0.8 allows
                // either step but rejects any skipped cell.
                Assert.True((point - previous).magnitude < 0.8f);   // one cell step at most
                wentAround |= Mathf.Abs(point.y) > 2f;
                previous = point;
            }
            Assert.True(wentAround);

            grid.SetObstacleActive(furniture, false, 7);
            NavigationPath straight = grid.FindPath(new Vector2(-3f, 0f), new Vector2(3f, 0f), false);
            // Without the obstacle the path takes 12 points, and points 3 and 8 stay on the
            // start's row at y 0.25, so it no longer bends.
            Assert.Equal(12, straight.GetPathLength());
            Assert.All(new[] { straight.PeekPoint(3), straight.PeekPoint(8) }, p => Assert.Equal(0.25f, p.y));
        }
    }
}
