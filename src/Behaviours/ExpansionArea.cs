/*
 * Reports an expansion area in world terms, taking the RectTransform's rect size and recentring it
 * on the transform's position.
 */
using CatCafe.Animators;
using Runaway.Extensions;
using UnityEngine;

namespace CatCafe.Behaviours {
  [RequireComponent(typeof(DebugRectangle))]
  public class ExpansionArea : MonoBehaviour {
    public string ID;
    public Rect GetExpansionAreaRect()
    {
      Rect r = (transform as RectTransform).rect;
      r.center = transform.position;
      return r;
    }
  }
}
