/*
 * Draws a string that bows upward between two points. UpdateString raises the midpoint by
 * _arcShift to form a control point and passes start, control and end to MakeSmoothCurve.
 * MakeSmoothCurve evaluates a Bézier curve by repeated linear interpolation, and the resulting
 * points go to the child LineRenderer.
 */
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace CatCafe.Animators {
  public class StringRenderer : MonoBehaviour {
    private LineRenderer _stringLineRenderer;
    private float _arcShift = 0.2f;

    void Awake()
    {
      _stringLineRenderer = transform.SearchForNamedChild<LineRenderer>("Line");
    }

    void Start()
    {
    }

    public void UpdateString(Vector2 start, Vector2 end)
    {
      Vector2 centrePoint = new Vector2((start.x + end.x) / 2f, (start.y + end.y) / 2f);
      // For example, start (0, 0) and end (2, 0) give a control point at (1, 0.2).
      Vector2 anchor = new Vector3(centrePoint.x, centrePoint.y + _arcShift, 0);
      Vector3[] curve = MakeSmoothCurve(new Vector3[]{start, anchor, end}, 2);
      _stringLineRenderer.positionCount = curve.Length;
      _stringLineRenderer.SetPositions(curve);
    }

    public void CancelStringUpdate()
    {
      StopAllCoroutines();
    }

    public static Vector3[] MakeSmoothCurve (Vector3[] arrayToCurve, float smoothness)
    {
      // Smoothness below 1 is raised to 1, so at least pointsLength samples are produced.
      if (smoothness < 1.0f) smoothness = 1.0f;

      int pointsLength      = 0;
      int curvedLength    = 0;

      pointsLength        = arrayToCurve.Length;

      // With 3 points and smoothness 2, curvedLength is 5, so the loop yields 6 points at t = 0,
      // 0.2, 0.4, 0.6, 0.8 and 1.
      curvedLength        = (pointsLength * Mathf.RoundToInt(smoothness)) - 1;
      var curvedPoints    = new System.Collections.Generic.List<Vector3>(curvedLength);
      Vector3[] pointsTemp;
      float t             = 0.0f;
      for (int pointInTimeOnCurve = 0; pointInTimeOnCurve < curvedLength + 1; pointInTimeOnCurve++) {
        t = Mathf.InverseLerp(0, curvedLength, pointInTimeOnCurve);
        // A fresh copy for each sample, because the reduction below overwrites it.
        pointsTemp = new Vector3[pointsLength];
        for (int j = 0; j < pointsLength; j++) {
          pointsTemp[j] = arrayToCurve[j];
        }
        // Each pass blends neighbours by t and drops one live point, until pointsTemp[0] holds the
        // curve point at t.
        for (int j = pointsLength - 1; j > 0; j--) {
          for (int i = 0; i < j; i++) {
            pointsTemp[i] = (1 - t) * pointsTemp[i] + t * pointsTemp[i + 1];
          }
        }

        curvedPoints.Add(pointsTemp[0]);
      }

      return curvedPoints.ToArray();
    }
  }
}
