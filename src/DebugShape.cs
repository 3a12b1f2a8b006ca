/*
 * Base for debug outlines drawn every frame, in edit mode too: Update refreshes the shape, then
 * draws it.
 */
using UnityEngine;

namespace CatCafe
{
 [ExecuteInEditMode]
 public abstract class DebugShape : MonoBehaviour
 {
  public bool AutoUpdate = true;

  public abstract void UpdateShape();

  public abstract void DrawShape();

  private void Update()
  {
   this.UpdateShape();
   this.DrawShape();
  }
 }
}
