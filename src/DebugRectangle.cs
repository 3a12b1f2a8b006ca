/*
 * Outlines a rectangle centred on the object's position with one-frame debug lines, taking its
 * width and height from the object's RectTransform before each draw.
 */
using UnityEngine;

namespace CatCafe
{
 public class DebugRectangle : DebugShape
 {
  public Vector2 Size;
  public Color Color;

  private Vector2[] _corners = new Vector2[4];

  public override void DrawShape()
  {
   // Corners go bottom-left, top-left, top-right, bottom-right, so the four segments below trace
   // the outline and close back at the start.
   this._corners[0] = new Vector2(this.transform.position.x - this.Size.x / 2f, this.transform.position.y - this.Size.y / 2f);
   this._corners[1] = new Vector2(this.transform.position.x - this.Size.x / 2f, this.transform.position.y + this.Size.y / 2f);
   this._corners[2] = new Vector2(this.transform.position.x + this.Size.x / 2f, this.transform.position.y + this.Size.y / 2f);
   this._corners[3] = new Vector2(this.transform.position.x + this.Size.x / 2f, this.transform.position.y - this.Size.y / 2f);
   this.DrawLineSegment(this._corners[0], this._corners[1]);
   this.DrawLineSegment(this._corners[1], this._corners[2]);
   this.DrawLineSegment(this._corners[2], this._corners[3]);
   this.DrawLineSegment(this._corners[3], this._corners[0]);
  }

  public override void UpdateShape()
  {
   // Requires a RectTransform; on any other transform the as-cast yields null and this line
   // throws.
   this.Size = (this.transform as RectTransform).rect.size;
  }

  private void DrawLineSegment(Vector2 start, Vector2 end)
  {
   Debug.DrawLine(start, end, this.Color, 0.0f, false);
  }
 }
}
