/*
 * Draws a plus-shaped cross centred on the object's world position as one-frame debug lines on
 * each Update, with arms spanning Size in x and in y; the z coordinate is dropped.
 */
using UnityEngine;

namespace CatCafe
{
 public class DebugCross : DebugShape
 {
   public Color Color;

   public float Size = 0.1f;

   private Vector2[] _endPoints = new Vector2[4];

   public override void DrawShape()
   {
    // With Size 0.1 at x = 2, the horizontal arm runs from x 1.95 to 2.05.
    this._endPoints[0] = new Vector2(this.transform.position.x - this.Size / 2f, this.transform.position.y);
    this._endPoints[1] = new Vector2(this.transform.position.x + this.Size / 2f, this.transform.position.y);
    this._endPoints[2] = new Vector2(this.transform.position.x, this.transform.position.y - this.Size / 2f);
    this._endPoints[3] = new Vector2(this.transform.position.x, this.transform.position.y + this.Size / 2f);
    this.DrawSegment(this._endPoints[0], this._endPoints[1]);
    this.DrawSegment(this._endPoints[2], this._endPoints[3]);
   }

   public override void UpdateShape()
   {
   }

   public void DrawSegment(Vector2 start, Vector2 end)
   {
    Debug.DrawLine(start, end, this.Color, 0.0f, false);
   }
 }
}
