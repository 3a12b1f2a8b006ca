/*
 * Widens the widget display toggle so that an attached MeshRenderer, when there is one, is shown
 * or hidden with the widget.
 */
using CatCafe.Enums;
using DG.Tweening;
using UnityEngine;

namespace CatCafe.Animators {
  public class HintBase : BehaviourWidget {
    protected override void SetDisplayWidget (bool active)
    {
      base.SetDisplayWidget(active);
      if(GetComponent<MeshRenderer>()) {
        GetComponent<MeshRenderer>().enabled = active;
      }
    }
  }
}
