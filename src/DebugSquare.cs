/*
 * Outlines a square of side Size centred on the object's position with one-frame debug lines;
 * UpdateShape does nothing, so Size comes only from its field value.
 */
using UnityEngine;

namespace CatCafe
{
 public class DebugSquare : DebugShape
 {
  public float Size = 1f;
  public Color Color;

  private Vector2[] _corners = new Vector2[4];

  public override void DrawShape()
  {
   // For Size 1 at the origin the corners are (-0.5,-0.5), (-0.5,0.5), (0.5,0.5) and (0.5,-0.5),
   // visited in that order and closed back at the first.
   this._corners[0] = new Vector2(this.transform.position.x - this.Size / 2f, this.transform.position.y - this.Size / 2f);
   this._corners[1] = new Vector2(this.transform.position.x - this.Size / 2f, this.transform.position.y + this.Size / 2f);
   this._corners[2] = new Vector2(this.transform.position.x + this.Size / 2f, this.transform.position.y + this.Size / 2f);
   this._corners[3] = new Vector2(this.transform.position.x + this.Size / 2f, this.transform.position.y - this.Size / 2f);
   this.DrawLineSegment(this._corners[0], this._corners[1]);
   this.DrawLineSegment(this._corners[1], this._corners[2]);
   this.DrawLineSegment(this._corners[2], this._corners[3]);
   this.DrawLineSegment(this._corners[3], this._corners[0]);
  }

  public override void UpdateShape()
  {
  }

  private void DrawLineSegment(Vector2 start, Vector2 end)
  {
   Debug.DrawLine(start, end, this.Color, 0.0f, false);
  }
 }
}
