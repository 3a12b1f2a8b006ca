/*
 * Forwards lock label text and visibility to the ExpansionLockRenderer on the child named
 * LockRenderer, which draws them on its canvas.
 */
using CatCafe.Animators;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
namespace CatCafe.Behaviours {
  public class ExpansionLockBehaviour : MonoBehaviour {
    private ExpansionLockRenderer _elr;

    void Awake()
    {
      _elr = transform.SearchForNamedChild<ExpansionLockRenderer>("LockRenderer");
    }

    public void UpdateLabel(string label)
    {
      _elr.SetLabel(label);
    }

    public void SetVisible(bool show)
    {
      _elr.SetVisible(show);
    }
  }
}
